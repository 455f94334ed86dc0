/*
 * On Awake, hides this object if any fairy from Bloom to index 6 is unlocked, or if this is not
 * the full version.
 */
using UnityEngine;

public class CheckFairyPack : MonoBehaviour {

	private const int LastFairyIndex = 6;

	private void Awake () {
		bool hasFairy = false;
		for (WinxFairy fairy = WinxFairy.Bloom; (int)fairy <= LastFairyIndex; ++fairy)
		{
			if (SavedGameState.FairyIsUnlocked(fairy))
			{
				hasFairy = true;
				break;
			}
		}
		
		// Show a choice of solo fairies, or a full-price upgrade
		if (hasFairy || !SavedGameState.FullVersion)
			gameObject.SetActive(false);
	}	

}
