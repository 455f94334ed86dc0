/*
 * Closes the shared shop when this object is clicked.
 */
using UnityEngine;

public class ShopPanelCloseOnClick : MonoBehaviour {
	
	void OnClick()
	{
		ShopPanel.SetShopActive(false);
	}
}
