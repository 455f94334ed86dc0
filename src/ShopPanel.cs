/*
 * A single shop UI shared through static members. Awake registers the instance and hides the shop,
 * and Start re-anchors the panel to its UIRoot shortly afterwards. SetShopActive shows or hides
 * ShopUI, chains the visible slots left to right, and shows the free slot only when an ad is
 * ready. Completed purchases pass through server verification, or straight through when no
 * WebServiceManager exists, into OnPurchaseVerified, which grants currency, boss tokens, fairies
 * or the full version by item id and logs analytics tagged with Context.
 */
using UnityEngine;
using Abyss;

[RequireComponent(typeof(UIPanel))]
public class ShopPanel : MonoBehaviour {
    /// <summary>
    /// Item ids that OnPurchaseVerified matches against the purchased item's Id.
    /// </summary>
    internal const string BossUnlockName = "com.alnero.abyss.tritannus_unlock";
    internal const string BossTokenName = "com.alnero.abyss.tritannus_token";
    
	public GameObject ShopUI;
	public UIToggle ShopToggle;
	public float SpacerWidth = 0.05f;

    public CheckBossTokenPurchase m_bossTokenPurchase;

    // Static to allow sharing shop between scenes without any effort.
    static ShopPanel instance;
    /// <summary>
    /// Optional suffix for analytics categories: "Shop" becomes "Shop." plus this value when it is
    /// not empty.
    /// </summary>
    private string shoppingContext = string.Empty;  
    
    void Awake()
    {
        instance = this;
		// The static members all go through instance, so this assignment must happen before any of
		// them is called.
		SetShopActive(false);
    }

    void Start () 
	{
		// Invoked by name after 0.02 seconds so anchoring runs after start-up; renaming ReAnchor
		// would silently stop it.
		Invoke("ReAnchor", 0.02f);
	}
	
    void OnEnable()
	{
		// Purchase completions are handled only while this panel is enabled.
		Unibiller.onPurchaseCompleteEvent += OnPurchaseComplete;		
	}
	
	void OnDisable()
	{
		Unibiller.onPurchaseCompleteEvent -= OnPurchaseComplete;
	}
	
	void ReAnchor()
	{
		UIPanel p = this.gameObject.GetComponent<UIPanel>();
		UIRoot root = GetComponentInParent<UIRoot>();
		// Anchors the panel to the transform of the nearest UIRoot among its parents.
		p.SetAnchor(root.transform);
	}
	
	public static bool GetShopActive()
	{
		// Reports ShopUI's own active flag, not whether its parents are active.
		return instance.ShopUI.activeSelf;
	}
	
	public static void SetShopActive(bool active)
	{
		instance.ShopUI.SetActive(active);
		if(instance.ShopToggle != null){
			// Keeps the toggle in step when the shop is opened or closed from code.
			instance.ShopToggle.value = active;
		}
		if(active){
            if (instance.m_bossTokenPurchase != null) {
                instance.m_bossTokenPurchase.UpdateActive();
            }
			Transform prec = null;
			// Slots are chained in hierarchy order: each slot with a UIRect is left-anchored to
			// the one before it, and the first keeps its own anchors because prec is still null.
			foreach(ShopPanelSlot sps in instance.ShopUI.GetComponentsInChildren<ShopPanelSlot>()){
				UIRect ua = sps.gameObject.GetComponent("UIRect") as UIRect;
				if(ua != null && prec != null){
                    Common.logDebug("Anchoring " + sps.gameObject.name + " to " + prec.gameObject.name);
					
					UIRect.AnchorPoint ap = new UIRect.AnchorPoint();
					ap.target = prec;
					// Relative position 1 + SpacerWidth puts the left edge past the previous
					// slot's right edge by SpacerWidth of its width; with the default 0.05 and a
					// 200-wide slot the gap is 10.
					ap.Set(instance.SpacerWidth+1,0f);
					ua.leftAnchor = ap;
                    // Reset and then update, so the new anchor takes effect now rather than on a
                    // later layout pass.
                    ua.ResetAnchors();
          			ua.UpdateAnchors();

				}
				prec = sps.transform;
			}

            // The free gems slot is special, it only appears when an ad is available, and needs to be re-anchored each time the shop is opened
			bool adAvailable = false;
			if(VideoAdManager.Instance != null && VideoAdManager.Instance.IsAdReady()){
				adAvailable = true;
			}



			// Searched for by name among the panel's descendants.
			GameObject freeSlot = Common.Find(instance.gameObject, "SlotFree", true);
			if(freeSlot != null){
				if(!adAvailable){
					freeSlot.SetActive(false);
				}else{
					freeSlot.SetActive(true);
					UIRect ua = freeSlot.gameObject.GetComponent<UIRect>();
						
					// The slot's label shows the text for the "ADCOL_SHOP" key.
					string localizedMessage = Localization.Get("ADCOL_SHOP");
					GameObject nameLabelHolder = Common.Find(freeSlot, "NameLabel", true);
					if(nameLabelHolder != null){
						UILabel nameLabel = nameLabelHolder.GetComponent<UILabel>();
						if(nameLabel!=null){
							nameLabel.text = localizedMessage;
						}
					}
					UIRect.AnchorPoint ap = new UIRect.AnchorPoint();
					// After the loop prec holds the last chained slot, so the free slot is placed
					// after all the others.
					ap.target = prec;
					ap.Set(instance.SpacerWidth+1,0f);
					ua.leftAnchor = ap;
                    ua.ResetAnchors();
          			ua.UpdateAnchors();
				}
			}
		}else{
			// The true argument includes inactive children, so closing the shop reactivates every
			// slot, including ones deactivated earlier.
			ShopPanelSlot[] shopSlots = instance.transform.GetComponentsInChildren<ShopPanelSlot>(true);
			foreach (ShopPanelSlot s in shopSlots){
				s.gameObject.SetActive(true);
			}	
		}
	}
	
	/// <summary>
	/// Starts an ad video when a VideoAdManager exists; no reward is granted in this method.
	/// </summary>
	public void PlayVideosForGems(){
		Common.logDebug("PlayVideosForGems");
		if(VideoAdManager.Instance != null){
			Common.logDebug("VideoAdManager.Instance != null");		
			VideoAdManager.Instance.PlayAdVideo();
		}
	}
	
	/// <summary>
	/// Static access to the instance's shopping context; a value set before a purchase tags that
	/// purchase's analytics events.
	/// </summary>
	public static string Context
	{
		get
		{
			return instance.shoppingContext;
		}
		set
		{
			instance.shoppingContext = value;
		}
	}
    
    private void OnPurchaseComplete(PurchaseEvent purchase)
    {
        // Purchases that FairyCashPurchase recognises are left out here.
        if (!FairyCashPurchase.isCashFairyPurchase(purchase))
        {
            if (WebServiceManager.instance != null)
            {
                WebServiceManager.instance.VerifyPurchase(purchase, OnPurchaseVerified);
            }
            else
            {
                Debug.LogWarning("No WebServiceManager to verify purchase");
               
                // Without a WebServiceManager the item is granted at once, with the receipt passed
                // along for logging.
                OnPurchaseVerified(purchase.Receipt, purchase.PurchasedItem);
            }
        }
    }

    private void OnPurchaseVerified(string receipt, PurchasableItem item)
    {
        switch (item.PurchaseType)
        {
            case PurchaseType.Consumable:
                // The granted amount is also sent as the analytics value.
                int amount = 0;
                if (item.Id == BossTokenName) {
                    // The boss token pack adds BossBattle.MaxTokenAmount tokens and closes the
                    // shop.
                    amount = BossBattle.MaxTokenAmount;
                    SavedGameState.AddBossTokens(amount);
                    ShopPanel.SetShopActive(false);
                } else {
                    // Other consumables grant the first number in the item description, so a
                    // description of "500 Gems" adds 500 currency.
                    amount = TextUtils.FirstNumberInString(item.description);
                    SavedGameState.AddCurrency(amount, true);
                }
                if (GoogleAnalytics.instance)
                {
					string context = "Shop";
					if(!shoppingContext.Equals(string.Empty))
						context = context +"."+ shoppingContext;
					
                    GoogleAnalytics.instance.LogEvent(context, "Bought", item.Id, amount);
                    GoogleAnalytics.instance.LogPurchase(receipt, item);
                }
                // Boss token packs do not count towards the gem-buying achievement.
                if (SocialSyncManager.instance != null && item.Id != BossTokenName)
                {
                    SocialSyncManager.instance.GiveAchievement(Achievement.Buy_Gems);
                }
                break;
            case PurchaseType.NonConsumable:
                if (item.Id == "com.alnero.abyss.fairypack")
                {
                    // Unlocks every fairy from Bloom to Roxy inclusive in enum order, each at a
                    // cost of 0.
                    for (WinxFairy fairy = WinxFairy.Bloom; (int) fairy <= (int) WinxFairy.Roxy; ++fairy)
                    {
                        SavedGameState.BuyFairy(fairy, 0);
                    }
                    if (SocialSyncManager.instance != null)
                    {
                        // Grants each achievement from Winx_Bloom to Winx_Flora inclusive in enum
                        // order.
                        for (Achievement achievement = Achievement.Winx_Bloom; (int) achievement <= (int) Achievement.Winx_Flora; ++achievement)
                        {
                            SocialSyncManager.instance.GiveAchievement(achievement);
                        }
                    }
                    ShopPanel.SetShopActive(false);
                }
                else if (item.Id == "com.alnero.abysslite.unlock")
                {
                    SavedGameState.FullVersion = true;
                    if (SocialSyncManager.instance != null)
                    {
                        SocialSyncManager.instance.GiveAchievement(Achievement.Unlock_Lite);
                    }
                    ShopPanel.SetShopActive(false);
                } 
                else if (item.Id == BossUnlockName) {
                    // Applies only on the first unlock: it sets level 1 and tops tokens up to the
                    // maximum; a repeat purchase changes nothing but still closes the shop.
                    if (SavedGameState.BossLevelUnlocked < 1) {
                        SavedGameState.BossLevelUnlocked = 1;
                        if (SavedGameState.BossTokens < BossBattle.MaxTokenAmount) {
                            SavedGameState.BossTokens = BossBattle.MaxTokenAmount;
                        }
                        GameObject lvlMarker = GameObject.Find("BossLvlMarker(Clone)");
                        if (lvlMarker != null) {
                            WebServiceManager.m_lastTimeCheck = System.DateTime.MinValue;
                        }
                    }
                    ShopPanel.SetShopActive(false);
                }

                // Non-consumables are logged with a value of 1 under the same context rule as
                // consumables.
                string purchaseContext = "Shop";
                if(!shoppingContext.Equals(string.Empty))
                    purchaseContext = purchaseContext +"."+ shoppingContext;
                
				GoogleAnalytics.instance.LogEvent(purchaseContext, "Bought", item.Id, 1);
				GoogleAnalytics.instance.LogPurchase(receipt, item);
                break;
        }
    }
} 
