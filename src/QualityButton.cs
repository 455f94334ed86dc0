/*
 * Binds a UIToggle to SavedGameState.HighQuality: Awake seeds the toggle from the saved flag and
 * each toggle writes it back.
 */
using UnityEngine;

public class QualityButton : MonoBehaviour
{
	public QualityButton ()
	{
	}
	
	void Awake()
	{
		this.gameObject.GetComponent<UIToggle>().startsActive = SavedGameState.HighQuality;
	}
	
	public void OnToggle()
	{
		SavedGameState.HighQuality = this.gameObject.GetComponent<UIToggle>().value;
    }
}
