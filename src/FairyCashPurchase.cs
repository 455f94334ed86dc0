/*
 * Purchase panel for the selected fairy, payable with 30,000 gems or real money through the store.
 * SetPrice runs on enable and on each avatar change; it finds the store product and hides the
 * panel for unlocked fairies or missing products. Gem purchases go through ConfirmationPopup to
 * OnConfirm. Cash purchases go through initiatePurchase, OnPurchaseComplete, server verification
 * and OnPurchaseVerified. Both paths unlock the fairy, refresh the selecter and deactivate the
 * panel.
 */
using UnityEngine;

public class FairyCashPurchase : MonoBehaviour
{
	private const int FAIRY_GEM_COST = 30000;
	
	public MenuAvatarSelecter Selecter;
	public UILabel PriceLabel;
	public UILabel BuyGemsLabel;
	public UIButton BuyGemsButton;
	public Color ActiveColour;
	public Color InactiveColour;
	public ConfirmationPopup ConfirmPopup;
	public LiteUnlockPanel LiteUnlockPopup;
	public AudioSource PurchaseSound;
	public GameObject ChoosePayment;
	
	private PurchasableItem shopItem;
	private string PurchasableItemId;
	
	private TweenScale scaler;

    /// <summary>
    /// Subscriptions made here are removed in OnDisable, so handlers only run while the panel is
    /// active.
    /// </summary>
    void OnEnable()
	{
		Selecter.SelectedAvatarEvent += SetPrice;
		WinxFairy fairy = Selecter.SelectedAvatar.WhoAmI;
        SetPrice(SavedGameState.FairyIsUnlocked(fairy), fairy);
        Unibiller.onPurchaseCompleteEvent += OnPurchaseComplete;
        BuyGemsLabel.text = FAIRY_GEM_COST.ToString("N0");
	}

	void OnDisable()
	{
		Selecter.SelectedAvatarEvent -= SetPrice;
        Unibiller.onPurchaseCompleteEvent -= OnPurchaseComplete;
	}

    private void SetPrice(bool unlocked, WinxFairy fairy)
    {
        // The product id is the fixed prefix plus the lowercase enum name, so Stella gives the
        // prefix followed by "stella". The id is kept for btnBuyCash.
        if (!unlocked)
        {
            // Find which product we want to set the price of
            string fmt = "com.alnero.abyss.";
            PurchasableItemId = fmt + fairy.ToString().ToLower();
            Debug.Log("trying to find product " + PurchasableItemId);
            shopItem = Unibiller.GetPurchasableItemById(PurchasableItemId);
            if (shopItem == null)
            {
                Debug.LogError("Couldn't find shop item " + PurchasableItemId);
            }
        }

        // An unlocked fairy skips the lookup and hides the panel, as does a product the store
        // cannot find.
        if (shopItem == null || unlocked)
        {
            gameObject.SetActive(false);
        }
        else
        {
            Common.logDebug("Found shop item " + PurchasableItemId);

            // and set the price text to display it
            if (PriceLabel != null)
            {
                PriceLabel.text = shopItem.localizedPriceString;
            }
        }
	}
	
	public void Open()
	{
		gameObject.SetActive(true);
	}
	
	public void Close()
	{
		gameObject.SetActive(false);
	}

    /// <summary>
    /// While the payment choice is open, re-evaluates each frame so the gem button follows balance
    /// changes.
    /// </summary>
    void Update()
    {
        if (ChoosePayment.activeSelf)
        {
            if (SavedGameState.Balance < FAIRY_GEM_COST)
            {
                BuyGemsButton.enabled = false;
                BuyGemsButton.SetState(UIButtonColor.State.Disabled, true);
            }
            else
            {
                BuyGemsButton.enabled = true;
                BuyGemsButton.SetState(UIButtonColor.State.Normal, true);
            }
        }
    }

    public void OnClick()
    {
        ChoosePayment.SetActive(true);
        if (SavedGameState.Balance < FAIRY_GEM_COST)
        {
            BuyGemsButton.enabled = false;
            BuyGemsButton.SetState(UIButtonColor.State.Disabled, true);
        }
        else
        {
            BuyGemsButton.enabled = true;
            BuyGemsButton.SetState(UIButtonColor.State.Normal, true);
        }
	}
	
    public void btnBuyCash()
    {
        // Uses the id from the last SetPrice; the result arrives later through OnPurchaseComplete.
        Unibiller.initiatePurchase(PurchasableItemId);
        ChoosePayment.SetActive(false);
    }

    public void btnBuyGems()
    {
        ChoosePayment.SetActive(false);
        // With too few gems nothing happens after the choice closes.
        if (SavedGameState.Balance >= FAIRY_GEM_COST)
        {
            string fairyname = Selecter.SelectedAvatar.WhoAmI.ToString().ToUpper();
            string strQuestion = Localization.Get("BUY_" + fairyname);
            if (ConfirmPopup != null)
            {
                // The popup clears its handlers after answering, so += adds at most one live
                // handler per click.
                ConfirmPopup.OnConfirmEvent += OnConfirm;
                ConfirmPopup.Open(strQuestion, FAIRY_GEM_COST);
            }
            else
            {
                OnConfirm(true);
            }
        }
	}
	
	public void OnConfirm(bool confirmed)
	{
		WinxFairy fairy = Selecter.SelectedAvatar.WhoAmI;
		// The fairy is read before the cancel check, but only a confirmed answer spends gems.
		if (!confirmed)
			return;
		
        // BuyFairy gets the 30,000 cost; a false result leaves everything unchanged.
        bool purchased = SavedGameState.BuyFairy(fairy, FAIRY_GEM_COST);
        if (!purchased)
        {
            Common.logDebug("No purchase");
            return;
        }
		
		Selecter.Notify();
		Selecter.SelectedAvatar.SetAura();
				
		gameObject.SetActive(false);

        if (GoogleAnalytics.instance)
        {
            GoogleAnalytics.instance.LogEvent("Fairy", "Bought", fairy.ToString(), FAIRY_GEM_COST);
        }

        if (SocialSyncManager.instance)
        {
            SocialSyncManager.instance.GiveAchievement("Winx_" + fairy.ToString());
        }

        if (PurchaseSound != null && AudioManager.SFXOn)
            PurchaseSound.Play();
	}

    public void btnCancel()
    {
        ChoosePayment.SetActive(false);
    }

    private void OnPurchaseComplete(PurchaseEvent purchase)
    {
        // Only cash-fairy products are handled. Verification goes through the web service when
        // present; otherwise the purchase is applied directly.
        if (isCashFairyPurchase(purchase))
            if (WebServiceManager.instance != null)
            {
                WebServiceManager.instance.VerifyPurchase(purchase, OnPurchaseVerified);
            }
            else
            {
                Debug.LogWarning("No WebServiceManager to verify purchase");
                OnPurchaseVerified(purchase.Receipt, purchase.PurchasedItem);
            }
    }

    /// <summary>
    /// Takes the fourth dot-separated segment of the product id, so "a.b.c.musa" gives "musa". Ids
    /// with fewer than four segments throw.
    /// </summary>
    public static bool isCashFairyPurchase(PurchaseEvent purchase)
    {
        string[] split = purchase.PurchasedItem.Id.Split('.');
        string fairyName = split[3];
        string[] cashFairies = new string[5] { "bloom", "stella", "flora", "musa", "tecna" };
        return TextUtils.Contains(cashFairies, fairyName);
    }

    private void OnPurchaseVerified(string receipt, PurchasableItem item)
    {
        string[] split = item.Id.Split('.');
        // The lowercase segment is capitalised to match the enum name, so "flora" parses as Flora.
        // Names without an enum member throw.
        string fairyName = Common.FirstCharToUpper(split[3]);
        WinxFairy fairy = (WinxFairy)System.Enum.Parse(typeof(WinxFairy), fairyName);
        // A cost of 0 unlocks the fairy without spending gems, since payment happened in the
        // store.
        bool purchased = SavedGameState.BuyFairy(fairy, 0);
        if (!purchased)
        {
            Common.logDebug("No purchase");
            return;
        }

        Selecter.Notify();
        Selecter.SelectedAvatar.SetAura();

        gameObject.SetActive(false);

        if (GoogleAnalytics.instance)
        {
            GoogleAnalytics.instance.LogEvent("Shop", "Bought", item.Id, 0);
            GoogleAnalytics.instance.LogPurchase(receipt, item);
        }

        if (SocialSyncManager.instance)
        {
            SocialSyncManager.instance.GiveAchievement("Winx_" + fairy.ToString());
        }
    }

    private void Awake()
    {
        scaler = gameObject.GetComponent<TweenScale>();

        // The sound is always taken from this scene path, replacing any inspector value. Awake
        // throws if the object is missing.
        PurchaseSound = GameObject.Find("SceneCamera/PurchaseSound").GetComponent<AudioSource>();
    }
	
	// Hack to get it to animate when there's not enough money
	public void Throb()
	{
		// Rewinds the TweenScale and plays it forward, so repeated calls restart the pulse.
		Common.logDebug("Throb?");
		if (scaler != null)
		{
			Common.logDebug(scaler.from + " -> " + scaler.to);
			Common.logDebug(scaler.animationCurve.ToString());
			scaler.ResetToBeginning();
			Common.logDebug(scaler.from + " -> " + scaler.to);
			scaler.PlayForward();
		}
	}
}
