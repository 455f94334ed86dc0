/*
 * One shop entry bound to a store item through PurchasableItemId. Awake looks the item up once and
 * deactivates the slot if it is missing; otherwise it fills the gem count, description, name and
 * price labels. A click opens the confirmation popup when one is configured, and otherwise starts
 * the purchase at once.
 */
using UnityEngine;

public class ShopPanelSlot : MonoBehaviour {
	public UILabel GemQuantityLabel;
	public UILabel DescriptionLabel;
	public UILabel NameLabel;
	public UILabel PriceLabel;
	
	public string PurchasableItemId;
	
	public bool ShowConfirmation = false;
	public ShopConfirmationPopup ConfirmPopup;
	
	private PurchasableItem shopItem;

	void Awake()
	{
		// The lookup happens only in Awake, so changing PurchasableItemId afterwards does not
		// rebind the slot.
		shopItem = Unibiller.GetPurchasableItemById(PurchasableItemId);
		if(shopItem == null)
		{
			Common.logDebug("Did Not Find shop item " + PurchasableItemId + "!");
			this.gameObject.SetActive(false);
			return;
		}
		Common.logDebug("Found shop item " + PurchasableItemId);
		if(GemQuantityLabel != null)
		{
			int descriptionInt = TextUtils.FirstNumberInString(shopItem.description);
			// "n0" adds group separators and no decimals, so 1500 shows as "1,500" under an
			// English culture.
			GemQuantityLabel.text = descriptionInt.ToString("n0");
		}
		if(DescriptionLabel != null)
		{
			DescriptionLabel.text = shopItem.localizedDescription;
		}
		if(NameLabel != null)
		{
            string title = shopItem.localizedTitle;
            int bracketStart = title.IndexOf('(');
            // Same trimming as the confirmation popup: "Gems (Game)" shows as "Gems".
            if (bracketStart > 0) {
                title = title.Substring(0, bracketStart).Trim();
            }
			NameLabel.text = title;
		}
		if(PriceLabel != null)
		{
			PriceLabel.text = shopItem.localizedPriceString;
		}
	}

	public void OnClick(){
		if(ShowConfirmation && shopItem != null && ConfirmPopup != null){
			ConfirmPopup.Open(shopItem);
		}else{
			InstantPurchase();
		}
	}
	
	private void InstantPurchase ()
	{
		if (shopItem == null) {	
			return;
		}
			
		// Purchases by id string; the popup path passes the item object instead.
		Unibiller.initiatePurchase(PurchasableItemId);
	}
}
