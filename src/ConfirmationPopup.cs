/*
 * Modal yes/no popup that shows a question and an optional gem cost, then reports the answer once
 * through OnConfirmEvent.
 */
using UnityEngine;

public class ConfirmationPopup : MonoBehaviour {
	
	public System.Action<bool> OnConfirmEvent;
	
	public UILabel QuestionLabel;
	public UILabel GemsLabel;
	
	public Color NotEnoughGemsColor = Color.white;
	
	public void Open(string question, int? numGems)
	{
		QuestionLabel.text = question;
		if (numGems.HasValue)
		{
			// The cost turns NotEnoughGemsColor when the balance is below it; 50 needed with 40
			// held shows the warning colour.
			if (SavedGameState.Balance < numGems.Value)
				GemsLabel.color = NotEnoughGemsColor;
			else
				GemsLabel.color = Color.white;
			GemsLabel.text = numGems.Value.ToString();
			GemsLabel.gameObject.SetActive(true);
		}
		else
		{
			GemsLabel.gameObject.SetActive(false);
		}
		
		gameObject.SetActive(true);
	}
	
	public void Confirm()
	{
		if (OnConfirmEvent != null)
			OnConfirmEvent(true);
		// Cleared after every answer, so handlers that callers add with += never carry over to the
		// next Open.
		OnConfirmEvent = null;
		gameObject.SetActive(false);
	}

	public void Cancel()
	{
		if (OnConfirmEvent != null)
			OnConfirmEvent(false);
		OnConfirmEvent = null;
		gameObject.SetActive(false);
	}
}
