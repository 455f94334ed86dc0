/*
 * Shows the gem balance in the sibling UILabel, refreshing on each balance change while enabled.
 */
using UnityEngine;

public class GemsLabel : MonoBehaviour
{
	public string Format = "000000";

	void OnEnable()
	{
		RefreshLabel(SavedGameState.Balance);
		SavedGameState.BalanceChanged += RefreshLabel;
	}
	
	void OnDisable()
	{
		SavedGameState.BalanceChanged -= RefreshLabel;
	}
	
	private void RefreshLabel(int amount)
	{
		UILabel label = gameObject.GetComponent<UILabel>();
		// The default "000000" pads with zeros, so 1234 shows as "001234".
		label.text = amount.ToString(Format);
	}
}
