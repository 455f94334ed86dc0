/*
 * Confirmation dialog for one purchasable item: Open fills the labels and shows it, Initiate
 * starts the purchase at most once, and any cancelled or completed purchase closes it. The store
 * callbacks are subscribed only while the popup is enabled.
 */
using UnityEngine;

public class ShopConfirmationPopup : MonoBehaviour 
{
	public UILabel DescriptionLabel;
	public UILabel PriceLabel;
	public UILabel NameLabel;
	
	private PurchasableItem currentItem;
	/// <summary>
	/// Set by Initiate and cleared by Close and OnDisable, so repeated taps while the store is
	/// working start only one purchase.
	/// </summary>
	bool busy;
	
	public void Close(){
		busy = false;
		this.gameObject.SetActive(false);
		currentItem = null;
	}
	
	public void Open(PurchasableItem item){
		currentItem = item;
		if (DescriptionLabel != null) {
			DescriptionLabel.text = item.localizedDescription;
		}
		if (PriceLabel != null) {
			PriceLabel.text = item.localizedPriceString;
		}
		if (NameLabel != null) {

            string title = item.localizedTitle;
            // Text from the first '(' onward is dropped, so "Gems (Game)" becomes "Gems"; a
            // bracket at position 0 leaves the title whole.
            int bracketStart = title.IndexOf('(');
            if (bracketStart > 0) {
                title = title.Substring(0, bracketStart).Trim();
            }


			NameLabel.text = title;
		}
		this.gameObject.SetActive(true);
	}
	
	public void Initiate(){
		if (busy) {
			return;
		}
		busy = true;
		Unibiller.initiatePurchase(currentItem);
	}
	
	void OnEnable()
	{
		Unibiller.onPurchaseCancelled += OnPurchaseCancelled;
		Unibiller.onPurchaseCompleteEvent += OnPurchaseComplete;
	}
	
	void OnDisable(){
		Unibiller.onPurchaseCancelled -= OnPurchaseCancelled;
		Unibiller.onPurchaseCompleteEvent -= OnPurchaseComplete;
		busy = false;
	}
	
	void OnPurchaseCancelled( PurchasableItem item )
	{
		// Closes on any cancellation or completion, whichever item it concerns.
		Close();
	}
	
	void OnPurchaseComplete(PurchaseEvent purchase)
	{
		Close();
	}
}
