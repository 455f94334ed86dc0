/*
 * Shows the background at FadeFromAlpha, with optional particles, for Duration seconds. It then
 * fades the alpha linearly to zero over FadeDuration and deactivates both objects. Re-enabling
 * restarts the sequence.
 */
using UnityEngine;

public class CelebrationParticles : MonoBehaviour 
{
	public float Duration = 2f;
	public float FadeDuration = 1f;
	public float FadeFromAlpha = 0.5f;
	public GameObject Particles;
	
	float accumTime;
	bool fading;
	UISprite background;
	
	void OnEnable()
	{
		accumTime = Duration;
		fading = false;
		background = gameObject.GetComponent<UISprite>();
		background.alpha = FadeFromAlpha;
		if (Particles != null)
			Particles.SetActive(true);
	}
	
	void Update ()
	{
		accumTime = Mathf.Max(accumTime - Time.deltaTime, 0);
		if (fading)
		{
			// With FadeFromAlpha 0.5 and FadeDuration 1, 0.25 s left gives alpha 0.125.
			background.alpha = FadeFromAlpha * (accumTime / FadeDuration);
			if (accumTime <= 0)
			{
				if (Particles != null)
					Particles.SetActive(false);
				gameObject.SetActive(false);
			}
		}
		else if (accumTime <= 0)
		{
			fading = true;
			accumTime = FadeDuration;
		}
	}
}
