/*
 * Deactivates itself on start; Restore asks Unibiller to restore earlier transactions and
 * deactivates the button again.
 */
using UnityEngine;

public class RestorePurchasesButton : MonoBehaviour
{
	public RestorePurchasesButton ()
	{
	}
	
	void Start()
	{
		this.gameObject.SetActive(false);
	}
	
	public void Restore()
	{
		UnityEngine.Debug.Log("Restore Purchases");
		Unibiller.restoreTransactions();
		this.gameObject.SetActive(false);
	}
}
