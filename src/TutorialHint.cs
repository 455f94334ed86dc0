/*
 * Fades a hint in on start and out on click with its TweenAlpha, and deactivates the object once a
 * fade ends fully transparent. Without a TweenAlpha none of this happens.
 */
using UnityEngine;

public class TutorialHint : MonoBehaviour {

	TweenAlpha myTween = null;
	// Use this for initialization
	void Awake () {
		myTween = this.gameObject.GetComponent<TweenAlpha>();
		if(myTween != null){
			// The callback fires after every finished fade; FadeFinished tells fade-out from
			// fade-in by the final alpha.
			myTween.SetOnFinished(new EventDelegate.Callback(this.FadeFinished));
		}
	}
	
	void Start () {
		FadeIn();
	}
	
	void OnClick()
	{
		FadeOut();
	}
	
	public void FadeIn()
	{
		Debug.Log("TutorialHint FadeIn");
		if(myTween != null)
		{
			myTween.enabled = true;
			// Resetting first makes a fade-in always start from the beginning, even after a
			// partial fade-out.
			myTween.ResetToBeginning();
			myTween.PlayForward();
			this.gameObject.SetActive(true);
		}	
	}
	
		
	public void FadeOut()
	{
		Debug.Log("TutorialHint FadeOut");
		if(myTween != null)
		{
			myTween.enabled = true;
			myTween.PlayReverse();
		}
	}
	
	void FadeFinished()
	{
		// Only a fade that ends at alpha 0 hides the hint; a finished fade-in leaves it showing.
		if(myTween.value == 0){
			this.gameObject.SetActive(false);
		}
	}
}
