/*
 * Gem purchase button for the selected fairy. SetPrice looks up the price by fairy index and shows
 * it with a gem sprite in the full version. OnClick opens the shop when gems are short; otherwise
 * it asks ConfirmationPopup, whose answer reaches OnConfirm. OnConfirm spends the gems, refreshes
 * the selecter and hides the button.
 */
using UnityEngine;

public class FairyPurchase : MonoBehaviour
{
	public MenuAvatarSelecter Selecter;
	public UILabel PriceLabel;
	public Color ActiveColour;
	public Color InactiveColour;
	public ConfirmationPopup ConfirmPopup;
	public LiteUnlockPanel LiteUnlockPopup;
	public AudioSource PurchaseSound;
	
	public string SpriteWithGem;
	public string SpriteWithoutGem;
	
	private int FairyPrice;
	private TweenScale scaler;
	private UISprite backgroundSprite;
	
	/// <summary>
	/// Indexed by the WinxFairy value; the first two entries cost nothing and the rest fall from
	/// 100,000 to 20,000.
	/// </summary>
	private static int[] FairyPriceList = new int[] {
		0,
		0,
		100000,
        80000,
        60000,
        40000,
        20000,
	};

	void OnEnable()
	{
        gameObject.SetActive(false); // A bit of a hack to make this work right.
	}

	void OnDisable()
	{
	}

	// Test whether we have enough money to buy this, then recolour the text
	// gray if not
	private void Recolour(int balance)
	{
		// Equal balance counts as enough: 20,000 held for a 20,000 price shows ActiveColour.
		bool haveEnough = balance >= FairyPrice;
		PriceLabel.color = haveEnough ? ActiveColour : InactiveColour;
	}
	
	private void SetPrice(bool unlocked, WinxFairy fairy)
	{
		// Fairies with values beyond the table's seven entries throw.
		FairyPrice = FairyPriceList[(int)fairy];

		if (SavedGameState.FullVersion)
		{
			PriceLabel.text = FairyPrice.ToString("n0");
			backgroundSprite.spriteName = SpriteWithGem;
		}
		else
		{
			// Outside the full version the price text is blank and the gem-free sprite is used.
			PriceLabel.text = string.Empty;
			backgroundSprite.spriteName = SpriteWithoutGem;
		}
		Recolour(SavedGameState.Balance);
	}
	
	private void SetPrice()
	{
		WinxFairy fairy = Selecter.SelectedAvatar.WhoAmI;
		SetPrice(SavedGameState.FairyIsUnlocked(fairy), fairy);
	}
	
	public void Open()
	{
	}
	
	public void Close()
	{
		gameObject.SetActive(false);
	}
	
	public void OnClick()
	{
		// Short of gems, the button pulses and the shop opens instead of the confirmation.
		if (FairyPrice > SavedGameState.Balance)
		{
			Throb();
			ShopPanel.SetShopActive(true);
			return;
		}
			
		string fairyname = Selecter.SelectedAvatar.WhoAmI.ToString().ToUpper();
		string strQuestion = Localization.Get("BUY_" + fairyname);
		if (ConfirmPopup != null)
		{
			// The popup clears handlers after each answer, so each click adds one fresh handler.
			ConfirmPopup.OnConfirmEvent += OnConfirm;
			ConfirmPopup.Open(strQuestion, FairyPrice);
		}
		else
		{
			OnConfirm(true);
		}
	}
	
	public void OnConfirm(bool confirmed)
	{
		WinxFairy fairy = Selecter.SelectedAvatar.WhoAmI;
		if (!confirmed)
			return;
		
        // Uses the FairyPrice set by the last SetPrice; a false result from BuyFairy stops here
        // with nothing changed.
        bool purchased = SavedGameState.BuyFairy(fairy, FairyPrice);
        if (!purchased)
        {
            Common.logDebug("No purchase");
            return;
        }
		
		Selecter.Notify();
		Selecter.SelectedAvatar.SetAura();
				
		gameObject.SetActive(false);

        if (GoogleAnalytics.instance) {
            GoogleAnalytics.instance.LogEvent("Fairy", "Bought", fairy.ToString(), FairyPrice);
        }

        if (SocialSyncManager.instance) {
            SocialSyncManager.instance.GiveAchievement("Winx_" + fairy.ToString());
        }

        if (PurchaseSound != null && AudioManager.SFXOn)
            PurchaseSound.Play();
	}

	private void Awake()
	{
		scaler = gameObject.GetComponent<TweenScale>();
		// PurchaseSound always comes from this scene path, overriding the inspector value.
		PurchaseSound = GameObject.Find("SceneCamera/PurchaseSound").GetComponent<AudioSource>();
		backgroundSprite = gameObject.GetComponent<UISprite>();
	}
	
	// Hack to get it to animate when there's not enough money
	public void Throb()
	{
		Common.logDebug("Throb?");
		if (scaler != null)
		{
			Common.logDebug(scaler.from + " -> " + scaler.to);
			Common.logDebug(scaler.animationCurve.ToString());
			// Restarting from the beginning makes each call replay the pulse.
			scaler.ResetToBeginning();
			Common.logDebug(scaler.from + " -> " + scaler.to);
			scaler.PlayForward();
		}
	}
}
