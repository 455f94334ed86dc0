/*
 * Checks the main menu's fairy choice, gem purchase, settings switches, language, info panel and
 * save-driven widgets. BuildMenu puts the menu together by hand under an inactive root, wiring the
 * avatar selecter, name card, confirmation popup and purchase panel to one another, then activates
 * the root and steps once so every component starts with its references set. Child and Button
 * create named children holding a component or a click callback, and Click sends OnClick as the UI
 * would. Restart checks what carries into the next start, and Dispose fails any test that logged
 * engine errors.
 */
using UnityEngine;
using Xunit;

public class MenuTests : TestHost
{
    public override void Dispose()
    {
        // The check sits in try so base.Dispose still runs when the assert throws.
        try
        {
            Assert.Empty(Engine.Errors);
        }
        finally
        {
            base.Dispose();
        }
    }

    /// <summary>
    /// Holds the parts BuildMenu wires up, so tests can click them and read their state.
    /// </summary>
    class Menu
    {
        /// <summary>
        /// The order is Stella, Aisha, Bloom, so index 1 is Aisha and index 2 is Bloom.
        /// </summary>
        public MainMenuAvatar[] Avatars = new MainMenuAvatar[3];
        public Transform Ready;
        public NameCard Card;
        public FairyCashPurchase Purchase;
        public UIButton GemsButton;
        public ConfirmationPopup Popup;
        public UIButton Ok, Cancel;
    }

    static T Child<T>(GameObject parent, string name) where T : Component
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go.AddComponent<T>();
    }

    static UIButton Button(GameObject parent, string name, EventDelegate.Callback call)
    {
        UIButton button = Child<UIButton>(parent, name);
        // The callback is added to the button's onClick list, so sending OnClick to the button
        // runs it.
        EventDelegate.Add(button.onClick, call);
        return button;
    }

    static void Click(Component c)
    {
        c.gameObject.SendMessage("OnClick");
    }

    // The main menu as the scene holds it; Aisha is owned and chosen on a first start.
    static Menu BuildMenu()
    {
        Menu m = new Menu();
        new GameObject("SceneCamera");
        GameObject root = new GameObject("MainMenu");
        // The root stays inactive until every reference is set, so the components start on a
        // complete menu.
        root.SetActive(false);
        MenuAvatarSelecter selecter = root.AddComponent<MenuAvatarSelecter>();
        WinxFairy[] fairies = { WinxFairy.Stella, WinxFairy.Aisha, WinxFairy.Bloom };
        for (int i = 0; i < 3; i++)
        {
            m.Avatars[i] = Child<MainMenuAvatar>(root, fairies[i].ToString());
            m.Avatars[i].WhoAmI = fairies[i];
            // The avatars stand at x = 3, 4 and 5, which the tests compare against after they
            // move.
            m.Avatars[i].transform.position = new Vector3(3 + i, 0, 0);
            new GameObject("Aura").transform.parent = m.Avatars[i].transform;
        }
        m.Ready = new GameObject("ReadyPosition").transform;
        m.Ready.parent = root.transform;
        selecter.AvailableAvatars = m.Avatars;
        selecter.ReadyPosition = m.Ready;

        m.Card = Child<NameCard>(root, "NameCard");
        m.Card.AvatarSelecter = selecter;
        m.Card.FairyColours = new Color[0];
        m.Card.NameLabel = Child<UILabel>(m.Card.gameObject, "Name");
        m.Card.TitleLabel = Child<UILabel>(m.Card.gameObject, "Title");

        m.Popup = Child<ConfirmationPopup>(root, "ConfirmationPopup");
        m.Popup.QuestionLabel = Child<UILabel>(m.Popup.gameObject, "Question");
        m.Popup.GemsLabel = Child<UILabel>(m.Popup.gameObject, "Gems");
        m.Ok = Button(m.Popup.gameObject, "OK", m.Popup.Confirm);
        m.Cancel = Button(m.Popup.gameObject, "Cancel", m.Popup.Cancel);
        // The popup and ChoosePayment start hidden; the tests expect them to show only after the
        // matching clicks.
        m.Popup.gameObject.SetActive(false);

        m.Purchase = Child<FairyCashPurchase>(root, "FairyCashPurchase");
        m.Purchase.Selecter = selecter;
        m.Purchase.BuyGemsLabel = Child<UILabel>(m.Purchase.gameObject, "GemsPrice");
        m.Purchase.ConfirmPopup = m.Popup;
        m.Purchase.ChoosePayment = new GameObject("ChoosePayment");
        m.Purchase.ChoosePayment.transform.parent = root.transform;
        // GemsButton and BuyGemsButton are the same button, placed under ChoosePayment.
        m.GemsButton = m.Purchase.BuyGemsButton = Button(m.Purchase.ChoosePayment, "btnBuyGems", m.Purchase.btnBuyGems);
        m.Purchase.ChoosePayment.SetActive(false);
        selecter.FairyCashPurchaseButton = m.Purchase;

        root.SetActive(true);
        Engine.Step();
        return m;
    }

    [Fact]
    public void NameCardClicksMoveToTheNextFairyAndKeepAnOwnedChoice()
    {
        // Spending all 50 gems on Bloom makes Bloom owned, while Stella stays unowned.
        SavedGameState.AddCurrency(50);
        SavedGameState.BuyFairy(WinxFairy.Bloom, 50);
        Menu m = BuildMenu();
        Assert.Equal("Aisha", m.Card.NameLabel.text);
        // A click straight after start still shows Aisha; after 40 steps she stands on the ready
        // position and the next click moves on.
        Click(m.Card);
        Assert.Equal("Aisha", m.Card.NameLabel.text);

        Engine.Step(40);
        Assert.Equal(m.Ready.position, m.Avatars[1].transform.position);
        Click(m.Card);
        Assert.Equal("Bloom", m.Card.NameLabel.text);
        Assert.Equal("Fairy of the Dragon Flame", m.Card.TitleLabel.text);
        Assert.False(m.Purchase.gameObject.activeSelf);
        Engine.Step(40);
        // Aisha returns to her starting x of 4, and Bloom takes the ready position.
        Assert.Equal(new Vector3(4, 0, 0), m.Avatars[1].transform.position);
        Assert.Equal(m.Ready.position, m.Avatars[2].transform.position);

        Click(m.Card);
        Assert.Equal("Stella", m.Card.NameLabel.text);
        // Stella is unowned, so the purchase panel shows, and after a restart the last owned
        // choice, Bloom, is restored.
        Assert.True(m.Purchase.gameObject.activeSelf);
        Restart();
        Assert.Equal(WinxFairy.Bloom, SavedGameState.LastSelectedFairy);
    }

    [Fact]
    public void UnlockingAFairyForGemsTakes30000AndOwnsIt()
    {
        // 30500 covers the 30000 price and leaves the 500 checked after confirming.
        SavedGameState.AddCurrency(30500);
        Menu m = BuildMenu();
        Engine.Step(40);
        // After the 40 steps one card click moves from Aisha to Bloom, who is locked here.
        Click(m.Card);
        Click(m.Purchase);
        Click(m.GemsButton);
        Assert.Equal("Unlock Bloom?", m.Popup.QuestionLabel.text);
        Click(m.Ok);

        Assert.Equal(500, SavedGameState.Balance);
        Assert.True(SavedGameState.FairyIsUnlocked(WinxFairy.Bloom));
        // The bought avatar's Aura child turns on, the purchase panel hides and its sound plays.
        Assert.True(m.Avatars[2].transform.Find("Aura").gameObject.activeSelf);
        Assert.False(m.Purchase.gameObject.activeSelf);
        Assert.True(m.Purchase.PurchaseSound.isPlaying);
        Restart();
        Assert.Equal(WinxFairy.Bloom, SavedGameState.LastSelectedFairy);
    }

    [Fact]
    public void TooFewGemsDisableTheGemsButtonAndCancellingBuysNothing()
    {
        // 29999 is one gem short of 30000, so the button starts disabled and clicking it opens no
        // popup.
        SavedGameState.AddCurrency(29999);
        Menu m = BuildMenu();
        Engine.Step(40);
        Click(m.Card);
        Click(m.Purchase);
        Assert.False(m.GemsButton.isEnabled);
        Click(m.GemsButton);
        Assert.False(m.Popup.gameObject.activeSelf);

        SavedGameState.AddCurrency(1);
        // With one more gem the button is enabled after a single step.
        Engine.Step();
        Assert.True(m.GemsButton.isEnabled);
        Click(m.GemsButton);
        Click(m.Cancel);
        Assert.False(m.Popup.gameObject.activeSelf);
        // Cancel spends nothing: the balance stays 30000, Bloom stays locked and the purchase
        // panel is still shown.
        Assert.Equal(30000, SavedGameState.Balance);
        Assert.False(SavedGameState.FairyIsUnlocked(WinxFairy.Bloom));
        Assert.True(m.Purchase.gameObject.activeSelf);
    }

    static UIToggle Switch<T>() where T : MonoBehaviour
    {
        GameObject go = new GameObject(typeof(T).Name);
        // The object is inactive while the toggle and its OnToggle listener are added, so the
        // listener is in place before the toggle starts.
        go.SetActive(false);
        UIToggle toggle = go.AddComponent<UIToggle>();
        toggle.onChange.Add(new EventDelegate(go.AddComponent<T>(), "OnToggle"));
        go.SetActive(true);
        return toggle;
    }

    [Fact]
    public void SoundMusicAndQualitySwitchesAreKeptForTheNextStart()
    {
        UIToggle sfx = Switch<SFXButton>(), music = Switch<MusicButton>(), quality = Switch<QualityButton>();
        GameObject shiny = new GameObject("Shiny");
        shiny.AddComponent<IfHighQuality>();
        Engine.Step();
        AudioSource bgm = GameObject.Find("BackgroundMusic").GetComponent<AudioSource>();
        Assert.True(bgm.isPlaying);

        Click(music);
        Assert.False(bgm.isPlaying);
        Click(sfx);
        // With music switched off, two sound clicks leave music on and playing again, and a third
        // click stops it.
        Click(sfx);
        Assert.True(AudioManager.MusicOn && bgm.isPlaying);
        Click(sfx);
        Assert.False(bgm.isPlaying);
        Click(quality);
        Assert.False(shiny.activeSelf);

        Engine.Reset();
        Restart();
        // After Reset and Restart all three settings come back off, and freshly built switches
        // start with their value off.
        Assert.False(AudioManager.SFXOn || AudioManager.MusicOn || SavedGameState.HighQuality);
        Assert.False(Switch<SFXButton>().value || Switch<QualityButton>().value);
    }

    [Fact]
    public void ChangingLanguageRelabelsTheMenuAndSurvivesARestart()
    {
        Menu m = BuildMenu();
        ToggleLanguageButton button = new GameObject("Language").AddComponent<ToggleLanguageButton>();
        // With an empty LanguageOrder, one click switches the language to fr and relabels the name
        // card's title.
        button.LanguageOrder = new string[0];
        Engine.Step();
        Click(button);
        Assert.Equal("fr", Localization.language);
        Assert.Equal("Fée des vagues", m.Card.TitleLabel.text);

        Engine.Reset();
        Restart();
        // A menu built after Reset and Restart shows the French title, so the language was kept.
        Assert.Equal("Fée des vagues", BuildMenu().Card.TitleLabel.text);
    }

    [Fact]
    public void TheLanguagesCheatOffersEveryLanguage()
    {
        ToggleLanguageButton button = new GameObject("Language").AddComponent<ToggleLanguageButton>();
        // With only en in the order the click stays on en; once the LANGUAGES cheat is toggled the
        // next click reaches fr.
        button.LanguageOrder = new[] { "en" };
        Engine.Step();
        Click(button);
        Assert.Equal("en", Localization.language);
        CheatManager.Toggle(Cheat.LANGUAGES);
        Click(button);
        Assert.Equal("fr", Localization.language);
    }

    [Fact]
    public void InfoPanelShowsTheCreditsWithHeadingsAndTheVersion()
    {
        GameObject go = new GameObject("InfoPanel");
        go.SetActive(false);
        InfoPanel info = go.AddComponent<InfoPanel>();
        // With HeadingsAreBold set, each heading is wrapped in colour and bold tags, and the
        // credits are split across the two labels.
        info.HeadingsAreBold = true;
        UILabel first = Child<UILabel>(go, "Credits1"), second = Child<UILabel>(go, "Credits2");
        info.VersionText = Child<UILabel>(go, "Version");
        go.SetActive(true);
        Engine.Step(5);
        Assert.Equal("[ffe600][b]Credits[/b][-]\nGame design and code\n", first.text);
        Assert.Equal("[ffe600][b]Thanks[/b][-]\nEveryone who played\n", second.text);
        Assert.Equal("1.0.2", info.VersionText.text);
    }

    static GameObject Shown<T>() where T : Component
    {
        GameObject go = new GameObject(typeof(T).Name);
        go.AddComponent<T>();
        Engine.Step();
        return go;
    }

    [Fact]
    public void GemsLabelFollowsTheBalanceAndObjectsShowByTheSave()
    {
        UILabel gems = new GameObject("Gems").AddComponent<UILabel>();
        gems.gameObject.AddComponent<GemsLabel>();
        GameObject offer = Shown<IfNeverPaid>();
        Assert.True(offer.activeSelf);
        // With nothing paid the offer shows, and the label pads a zero balance to six digits.
        Assert.Equal("000000", gems.text);
        Assert.False(Shown<DebugOnly>().activeSelf);
        Assert.True(Shown<CheckFairyPack>().activeSelf);
        SavedGameState.FullVersion = false;
        // CheckFairyPack is only checked again on a new object, while FullOnly follows FullVersion
        // without any step.
        Assert.False(Shown<CheckFairyPack>().activeSelf);
        GameObject fullOnly = Shown<FullOnly>();
        Assert.False(fullOnly.activeSelf);
        SavedGameState.FullVersion = true;
        Assert.True(fullOnly.activeSelf);

        // Adding 1234 with true hides the never-paid offer, and the label shows 001234; spending
        // 34 then leaves 001200.
        SavedGameState.AddCurrency(1234, true);
        Assert.Equal("001234", gems.text);
        Assert.False(offer.activeSelf);
        SavedGameState.BuyFairy(WinxFairy.Bloom, 34);
        Assert.Equal("001200", gems.text);
        // Once Bloom has been bought, a new CheckFairyPack object starts hidden.
        Assert.False(Shown<CheckFairyPack>().activeSelf);
    }
}
