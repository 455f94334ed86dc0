/*
 * Keeps this object visible only for players who have never paid, rechecking EverPaid whenever the
 * balance changes.
 */
using UnityEngine;

public class IfNeverPaid : MonoBehaviour
{
	void Start()
	{
		OnBalanceChanged(SavedGameState.Balance);
		SavedGameState.BalanceChanged += OnBalanceChanged;
	}
	
	void OnDestroy()
	{
		SavedGameState.BalanceChanged -= OnBalanceChanged;
	}

	void OnBalanceChanged(int amount)
	{
		gameObject.SetActive(!SavedGameState.EverPaid);
	}
}
