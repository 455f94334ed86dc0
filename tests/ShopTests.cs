/*
 * Builds the shop and fairy-purchase UI in code, wiring the NGUI objects by hand, and drives them
 * with simulated clicks against the stub store Unibiller and a local GameServer that verifies
 * receipts. A purchase only succeeds once Unibiller.MarkPaid has flagged the product. When a
 * WebServiceManager is running, the server must also accept the receipt, and the grant arrives
 * over later frames, which is why the tests use StepUntil. Without a manager, a paid purchase is
 * granted at once. Dispose checks that no engine errors were logged and always resets the store
 * and server.
 */
using Abyss;
using UnityEngine;
using Xunit;

public class ShopTests : TestHost
{
    const string Medium = "com.alnero.abyss.gems_medium", Small = "com.alnero.abyss.gems_small";
    readonly GameServer.GameServer m_server = new GameServer.GameServer();

    /// <summary>
    /// The error check sits in try so the store's transactions, the host and the server are cleaned
    /// up even when the assert throws, and a later test does not start with these purchases marked
    /// paid.
    /// </summary>
    public override void Dispose()
    {
        try
        {
            Assert.Empty(Engine.Errors);
        }
        finally
        {
            Unibiller.clearTransactions();
            base.Dispose();
            m_server.Dispose();
        }
    }

    internal static GameObject Child(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go;
    }

    internal static UILabel Label(GameObject parent, string name)
    {
        return Child(parent, name).AddComponent<UILabel>();
    }

    /// <summary>
    /// The callback goes on the button's onClick, so Click's SendMessage of OnClick runs it.
    /// </summary>
    internal static GameObject Button(GameObject parent, string name, EventDelegate.Callback call)
    {
        GameObject go = Child(parent, name);
        EventDelegate.Add(go.AddComponent<UIButton>().onClick, call);
        return go;
    }

    internal static void Click(Component c)
    {
        Click(c.gameObject);
    }

    /// <summary>
    /// SendMessage reaches every component on the object that has an OnClick method, whether a
    /// UIButton or the game's own click handlers.
    /// </summary>
    internal static void Click(GameObject go)
    {
        go.SendMessage("OnClick");
    }

    void StartManager()
    {
        m_server.Start();
        // The object stays inactive while the component is added, so ServerUrl points at the local
        // server before the manager is enabled.
        GameObject go = new GameObject("WebServiceManager");
        go.SetActive(false);
        go.AddComponent<WebServiceManager>().ServerUrl = m_server.Url;
        go.SetActive(true);
    }

    internal class Shop
    {
        public ShopPanel Panel;
        public UIToggle Toggle;
        public GameObject Close, Buy;
        public ShopConfirmationPopup Popup;
    }

    // The shop as the scene holds it: a toggle, the panel with its slots and the confirmation popup.
    internal static Shop BuildShop()
    {
        Shop s = new Shop();
        GameObject root = new GameObject("UI Root");
        root.AddComponent<UIRoot>();
        GameObject panel = Child(root, "ShopPanel");
        // The panel stays inactive until every reference is assigned, so its start-up code sees
        // the whole hierarchy; the step after activation lets that code run.
        panel.SetActive(false);
        panel.AddComponent<UIPanel>();
        s.Panel = panel.AddComponent<ShopPanel>();
        s.Panel.ShopUI = Child(panel, "ShopUI");
        s.Close = Child(s.Panel.ShopUI, "Close");
        s.Close.AddComponent<ShopPanelCloseOnClick>();
        s.Popup = Child(panel, "ConfirmPopup").AddComponent<ShopConfirmationPopup>();
        s.Popup.NameLabel = Label(s.Popup.gameObject, "Name");
        s.Popup.PriceLabel = Label(s.Popup.gameObject, "Price");
        s.Buy = Button(s.Popup.gameObject, "Buy", s.Popup.Initiate);
        // The popup starts hidden; a slot with ShowConfirmation opens it.
        s.Popup.gameObject.SetActive(false);
        GameObject toggle = Child(root, "ShopButton");
        // The same toggle is the panel's ShopToggle and the one the tests click, so closing the
        // shop can be checked through Toggle.value.
        s.Panel.ShopToggle = s.Toggle = toggle.AddComponent<UIToggle>();
        toggle.AddComponent<ShopPanelToggle>();
        panel.SetActive(true);
        Engine.Step();
        return s;
    }

    static ShopPanelSlot Slot(Shop s, string id, bool confirm = false)
    {
        // Each slot sits under ShopUI and fills its three labels from the product named by id when
        // the shop opens.
        ShopPanelSlot slot = Child(s.Panel.ShopUI, id).AddComponent<ShopPanelSlot>();
        slot.PurchasableItemId = id;
        slot.ShowConfirmation = confirm;
        slot.ConfirmPopup = s.Popup;
        slot.NameLabel = Label(slot.gameObject, "Name");
        slot.PriceLabel = Label(slot.gameObject, "Price");
        slot.GemQuantityLabel = Label(slot.gameObject, "Gems");
        return slot;
    }

    [Fact]
    public void ToggleAndCloseButtonOpenAndCloseTheShopWhoseSlotsShowTheirProducts()
    {
        Shop s = BuildShop();
        ShopPanelSlot slot = Slot(s, Medium);
        Assert.False(ShopPanel.GetShopActive());
        Click(s.Toggle);
        Assert.True(s.Panel.ShopUI.activeSelf);
        // Opening the shop writes the product's name, price and gem count into the slot, and 5500
        // gems shows with a thousands separator.
        Assert.Equal("Medium Gem Pack", slot.NameLabel.text);
        Assert.Equal("$4.99", slot.PriceLabel.text);
        Assert.Equal("5,500", slot.GemQuantityLabel.text);
        Click(s.Close);
        Assert.False(s.Panel.ShopUI.activeSelf);
        Assert.False(s.Toggle.value);
    }

    [Fact]
    public void UnpaidGemPackGrantsNothingAndClosesThePopupEachTime()
    {
        Shop s = BuildShop();
        ShopPanelSlot slot = Slot(s, Medium, true);
        Click(s.Toggle);
        // Running twice shows that the popup can be opened again after an unpaid buy closes it.
        for (int i = 0; i < 2; i++)
        {
            Click(slot);
            Assert.True(s.Popup.gameObject.activeSelf);
            Assert.Equal("Medium Gem Pack", s.Popup.NameLabel.text);
            Click(s.Buy);
            Assert.False(s.Popup.gameObject.activeSelf);
        }
        // The product was never marked paid, so nothing is granted and EverPaid stays false.
        Assert.Equal(0, SavedGameState.Balance);
        Assert.False(SavedGameState.EverPaid);
    }

    [Fact]
    public void PaidAndVerifiedGemPackAddsPaidGemsAndTheBuyGemsAchievement()
    {
        StartManager();
        new GameObject("SocialSync").AddComponent<SocialSyncManager>();
        Shop s = BuildShop();
        ShopPanelSlot slot = Slot(s, Medium, true);
        Click(s.Toggle);
        // MarkPaid returns the receipt that AcceptReceipt makes the server approve; this has to
        // happen before the click for the purchase to succeed.
        m_server.AcceptReceipt(Unibiller.MarkPaid(Medium));
        Click(slot);
        Click(s.Buy);
        Assert.False(s.Popup.gameObject.activeSelf);
        // The grant waits on server verification, which finishes over later frames.
        StepUntil(() => SavedGameState.Balance > 0);
        Assert.Equal(5500, SavedGameState.Balance);
        Assert.True(SavedGameState.EverPaid);
        Assert.Equal(100, SavedGameState.GetAchievement(Achievement.Buy_Gems));
        // The analytics event records the product id and the 5500 gems granted.
        Assert.Contains("Event Shop / Bought / " + Medium + " / 5500", GoogleAnalytics.instance.Logged);
    }

    [Fact]
    public void BossFairyPackAndLiteProductsGrantWhatTheyUnlockAndCloseTheShop()
    {
        StartManager();
        new GameObject("SocialSync").AddComponent<SocialSyncManager>();
        // Starting from the lite version lets the last product show that it sets FullVersion.
        SavedGameState.FullVersion = false;
        Shop s = BuildShop();
        string[] ids = { "com.alnero.abyss.tritannus_unlock", "com.alnero.abyss.tritannus_token", "com.alnero.abyss.fairypack", "com.alnero.abysslite.unlock" };
        foreach (string id in ids)
        {
            ShopPanelSlot slot = Slot(s, id);
            // The shop is reopened each round because every one of these purchases closes it.
            Click(s.Toggle);
            m_server.AcceptReceipt(Unibiller.MarkPaid(id));
            Click(slot);
            StepUntil(() => !ShopPanel.GetShopActive());
            Assert.False(ShopPanel.GetShopActive());
        }
        Assert.Equal(1, SavedGameState.BossLevelUnlocked);
        Assert.Equal(100, SavedGameState.BossTokens);
        for (WinxFairy f = WinxFairy.Bloom; f <= WinxFairy.Roxy; f++)
            Assert.True(SavedGameState.FairyIsUnlocked(f));
        for (Achievement a = Achievement.Winx_Bloom; a <= Achievement.Winx_Flora; a++)
            Assert.Equal(100, SavedGameState.GetAchievement(a));
        Assert.True(SavedGameState.FullVersion);
        Assert.Equal(100, SavedGameState.GetAchievement(Achievement.Unlock_Lite));
        // None of these products is a gem pack, so Buy_Gems stays 0 and no gems are added.
        Assert.Equal(0, SavedGameState.GetAchievement(Achievement.Buy_Gems));
        Assert.Equal(0, SavedGameState.Balance);
    }

    [Fact]
    public void WithoutAWebServiceManagerAPaidPurchaseIsGrantedUnverified()
    {
        Shop s = BuildShop();
        ShopPanelSlot slot = Slot(s, Small);
        Click(s.Toggle);
        // No WebServiceManager exists here, so the paid purchase is granted inside the click, with
        // no stepping: 1000 gems for the small pack.
        Unibiller.MarkPaid(Small);
        Click(slot);
        Assert.Equal(1000, SavedGameState.Balance);
        Assert.True(SavedGameState.EverPaid);
    }

    [Fact]
    public void BuyingAFairyForCashNeedsAPaidAndVerifiedPurchaseAndGivesItsAura()
    {
        StartManager();
        new GameObject("SceneCamera");
        GameObject root = new GameObject("MainMenu");
        root.SetActive(false);
        MenuAvatarSelecter selecter = root.AddComponent<MenuAvatarSelecter>();
        MainMenuAvatar stella = Child(root, "Stella").AddComponent<MainMenuAvatar>();
        stella.WhoAmI = WinxFairy.Stella;
        GameObject aura = Child(stella.gameObject, "Aura");
        aura.SetActive(false);
        selecter.AvailableAvatars = new[] { stella };
        selecter.ReadyPosition = Child(root, "ReadyPosition").transform;
        FairyCashPurchase purchase = Child(root, "FairyCashPurchase").AddComponent<FairyCashPurchase>();
        selecter.FairyCashPurchaseButton = purchase;
        purchase.Selecter = selecter;
        purchase.BuyGemsLabel = Label(purchase.gameObject, "GemsPrice");
        purchase.ChoosePayment = Child(purchase.gameObject, "ChoosePayment");
        purchase.BuyGemsButton = Button(purchase.ChoosePayment, "btnBuyGems", purchase.btnBuyGems).GetComponent<UIButton>();
        GameObject cash = Button(purchase.ChoosePayment, "btnBuyCash", purchase.btnBuyCash);
        // ChoosePayment starts hidden; clicking the purchase component opens it, and btnBuyCash
        // starts the store purchase.
        purchase.ChoosePayment.SetActive(false);
        root.SetActive(true);
        Engine.Step();

        Click(purchase);
        Click(cash);
        // Without a paid mark, the cash purchase fails: the payment choice closes and Stella stays
        // locked.
        Assert.False(purchase.ChoosePayment.activeSelf);
        Assert.False(SavedGameState.FairyIsUnlocked(WinxFairy.Stella));

        m_server.AcceptReceipt(Unibiller.MarkPaid("com.alnero.abyss.stella"));
        Click(purchase);
        Click(cash);
        StepUntil(() => SavedGameState.FairyIsUnlocked(WinxFairy.Stella));
        Assert.True(SavedGameState.FairyIsUnlocked(WinxFairy.Stella));
        // Once verified, the unlock also shows the avatar's aura and hides the purchase button.
        Assert.True(aura.activeSelf);
        Assert.False(purchase.gameObject.activeSelf);
    }

    [Fact]
    public void RestorePurchasesRestoresNothing()
    {
        SavedGameState.FullVersion = false;
        BuildShop();
        GameObject go = new GameObject("RestorePurchases");
        RestorePurchasesButton restore = go.AddComponent<RestorePurchasesButton>();
        EventDelegate.Add(go.AddComponent<UIButton>().onClick, restore.Restore);
        Click(restore);
        Engine.Step(5);
        // One assert covers three things: the button object hides itself, and neither the full
        // version nor Bloom comes back, since no purchase was ever made.
        Assert.False(go.activeSelf || SavedGameState.FullVersion || SavedGameState.FairyIsUnlocked(WinxFairy.Bloom));
    }
}
