/*
 * Keeps this object active only in the full version. It checks once at Start and again whenever
 * the full version is unlocked, unsubscribing when destroyed.
 */
using UnityEngine;

public class FullOnly : MonoBehaviour
{
	void Start()
	{
		OnUnlockedFullVersion();
		// Subscribing after the first check lets a later unlock reactivate an object hidden here.
		SavedGameState.UnlockedFullVersion += OnUnlockedFullVersion;
	}

	void OnDestroy()
	{
		SavedGameState.UnlockedFullVersion -= OnUnlockedFullVersion;
	}

	// Shown only in the full version; unlocking it shows the object again.
	void OnUnlockedFullVersion()
	{
		gameObject.SetActive(SavedGameState.FullVersion);
	}
}
