/*
 * On click, opens or closes the shared shop to match this object's UIToggle value, and does
 * nothing when there is no UIToggle.
 */
using UnityEngine;

public class ShopPanelToggle : MonoBehaviour {
	void ShowOrHideShopPanel()
	{
		UIToggle uiToggle = this.gameObject.GetComponent<UIToggle>();
		if(uiToggle != null)
		{
			ShopPanel.SetShopActive(uiToggle.value);
		}
	}
	
	public void OnClick()
	{
		ShowOrHideShopPanel();
	}
}
