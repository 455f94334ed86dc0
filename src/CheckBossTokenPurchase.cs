/*
 * Shows the boss-token purchase button only when the boss is unlocked, tokens are at or below the
 * threshold, and boss battles are enabled. It rechecks on Awake and on every enable.
 */
using UnityEngine;

public class CheckBossTokenPurchase : MonoBehaviour {

	/// <summary>
	/// Private and never assigned, so it stays 0: the button can show only when BossTokens is 0 or
	/// less.
	/// </summary>
	private float MaxTokensBeforePurchase;
	
	private void Awake() {
		UpdateActive();
	}
	
	private bool CheckShouldBeActive() {
		bool active = true;
		
		// Haven't unlocked boss yet, so no need to show the button
		if (SavedGameState.BossLevelUnlocked <= 0)
			active = false;
		// Don't bother while there are tokens left
		else if (SavedGameState.BossTokens > MaxTokensBeforePurchase)
			active = false;
		// Don't show if boss battles are turned off in the database
		else if (!BossBattleManager.BossEnabled)
			active = false;
		
		return active;
	}
	
	internal void UpdateActive()
	{
		bool shouldBeActive = CheckShouldBeActive();
		// Calls SetActive only on a real change.
		if (gameObject.activeSelf != shouldBeActive)
			gameObject.SetActive(shouldBeActive);
	}
	
	void OnEnable()
	{
		UpdateActive();
	}
}
