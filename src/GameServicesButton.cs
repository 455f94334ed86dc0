/*
 * Opens the game services UI when SocialSyncManager exists; otherwise the click does nothing.
 */
using UnityEngine;

public class GameServicesButton : MonoBehaviour 
{
	public void OnClick() 
	{
		if (SocialSyncManager.instance != null)
		{
			SocialSyncManager.instance.ShowGameServicesUI();
		}
	}
}
