/*
 * Shows the boss-unlock button only while the boss level is still locked and boss battles are
 * enabled, rechecking on Awake and on every enable.
 */
using UnityEngine;

public class CheckBossPurchase : MonoBehaviour {

	private void Awake() {
		UpdateActive();
	}

	private bool CheckShouldBeActive() {
		bool active = true;
		
		// Already unlocked, so no need to show the button
		if (SavedGameState.BossLevelUnlocked > 0 || !BossBattleManager.BossEnabled)
			active = false;		
		
		return active;
	}
	
	internal void UpdateActive()
	{
		gameObject.SetActive(CheckShouldBeActive());
	}
	
	void OnEnable()
	{
		UpdateActive();
	}
}
