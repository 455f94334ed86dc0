/*
 * Covers the social, analytics and platform code: the Facebook connect popup and its gem reward,
 * achievement bookkeeping, analytics logging, debug buttons, coupons and Android-only buttons.
 * Each test starts a local GameServer and a fake Facebook user u1. Dispose asserts that no engine
 * errors were logged, then clears every static fake (the user, store transactions, Android fields,
 * the opened URL and the quit flag) before disposing the host and server. The Facebook flow runs
 * through FacebookManager's states over several frames, so tests step until a state such as
 * LoggedIn or GotPhotos is reached.
 */
using System;
using Abyss;
using UnityEngine;
using Xunit;

public class SocialTests : TestHost
{
    readonly GameServer.GameServer m_server = new GameServer.GameServer();

    public SocialTests()
    {
        m_server.Start();
        FB.SetLocalUser("u1", "Ann Lee", "Ann");
    }

    public override void Dispose()
    {
        try
        {
            Assert.Empty(Engine.Errors);
        }
        finally
        {
            FB.SetLocalUser(null, null, null);
            Unibiller.clearTransactions();
            AndroidJavaClass.Fields.Clear();
            Application.openedURL = null;
            Application.quitting = false;
            base.Dispose();
            m_server.Dispose();
        }
    }

    static GameObject Child(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go;
    }

    static void Click(GameObject go)
    {
        go.SendMessage("OnClick");
    }

    WebServiceManager StartManager()
    {
        GameObject go = new GameObject("WebServiceManager");
        // The object stays inactive during setup, so the manager is enabled only once ServerUrl
        // points at the local server.
        go.SetActive(false);
        WebServiceManager manager = go.AddComponent<WebServiceManager>();
        manager.ServerUrl = m_server.Url;
        go.SetActive(true);
        return manager;
    }

    class Menu
    {
        public WebServiceManager Web;
        public GameObject Button, Popup, Connect;
        public UILabel Text;

        public FacebookManager Facebook
        {
            // The FacebookManager is read from the WebServiceManager's object rather than created
            // here.
            get { return Web.GetComponent<FacebookManager>(); }
        }
    }

    // The main menu's Facebook button and its reward popup.
    Menu StartMenu()
    {
        Menu m = new Menu();
        // An empty MainMenu scene is registered and loaded, so the current scene is MainMenu
        // before the button starts.
        Engine.RegisterScene("MainMenu", () => { });
        Application.LoadLevel("MainMenu");
        m.Web = StartManager();
        m.Button = new GameObject("FacebookButton");
        m.Button.AddComponent<UISprite>();
        UIButton button = m.Button.AddComponent<UIButton>();
        FacebookButton facebook = m.Button.AddComponent<FacebookButton>();
        EventDelegate.Add(button.onClick, facebook.showPopup);
        // The popup is assigned straight into the public m_popup field and stays hidden until
        // showPopup runs.
        m.Popup = facebook.m_popup = Child(m.Button, "Popup");
        m.Text = Child(m.Popup, "lblFacebookText").AddComponent<UILabel>();
        m.Connect = Child(m.Popup, "Connect");
        EventDelegate.Add(m.Connect.AddComponent<UIButton>().onClick, facebook.connectPressed);
        m.Popup.SetActive(false);
        Engine.Step();
        return m;
    }

    Menu Connect()
    {
        Menu m = StartMenu();
        Click(m.Button);
        // The popup text advertises the 50-gem reward that the first connect pays.
        Assert.Equal("Connect to Facebook for 50 gems", m.Text.text);
        Click(m.Connect);
        Assert.False(m.Popup.activeSelf);
        return m;
    }

    [Fact]
    public void FacebookConnectSavesTheTokenGivesFiftyGemsOnceAndFetchesScores()
    {
        bool posted = false;
        // A score of 7 for u1 is posted first through a throwaway manager, and Engine.Reset then
        // clears it so the menu starts alone; this is the one player later listed for level 7.
        StartManager().PostScore(r => posted = true, "abysslevel", "u1", 7);
        StepUntil(() => posted);
        Engine.Reset();

        Menu m = Connect();
        // Connecting logs in, loads the player list for level 7 and ends in GotPhotos; the extra
        // step lets the remaining work finish.
        StepUntil(() => m.Facebook.getPlayerList(7).Count == 1 && m.Facebook.CurrentState == FacebookManager.State.GotPhotos);
        Engine.Step();
        Assert.Equal("Ann", m.Facebook.getPlayerList(7)[0].FirstName);
        Assert.Null(GameObject.Find("LevelMapManager"));
        Assert.Equal(50, SavedGameState.Balance);
        Assert.Equal(FB.AccessToken, SavedGameState.FBAccessToken);
        // After a connect, the button is disabled so it cannot be pressed again.
        Assert.False(m.Button.GetComponent<UIButton>().enabled);

        Engine.Reset();
        // The restart keeps the saved token. With the SDK logged out, the new menu still reaches
        // GotPhotos, and the balance stays 50, so the reward is paid only once.
        Restart();
        FB.Logout();
        m = StartMenu();
        StepUntil(() => m.Facebook.CurrentState == FacebookManager.State.GotPhotos);
        Assert.Equal(50, SavedGameState.Balance);
        Assert.Equal(FB.AccessToken, SavedGameState.FBAccessToken);
    }

    [Fact]
    public void FacebookWithoutAUserChangesNothingAndPostsNoScore()
    {
        FB.SetLocalUser(null, null, null);
        Menu m = Connect();
        Engine.Step(5);
        Assert.Equal(FacebookManager.State.NotStarted, m.Facebook.CurrentState);
        Assert.True(m.Button.GetComponent<UIButton>().enabled);
        Assert.Equal(0, SavedGameState.Balance);
        Assert.Equal("", SavedGameState.FBAccessToken);
        Assert.False(SavedGameState.FBHadReward);
        // postScore is called with nobody signed in to show that it does nothing that logs an
        // error, which Dispose would catch.
        m.Facebook.postScore(3);
    }

    [Fact]
    public void AFailedProfileQueryClearsTheTokenAndBringsTheButtonBack()
    {
        Menu m = Connect();
        StepUntil(() => m.Facebook.CurrentState == FacebookManager.State.LoggedIn);
        Assert.NotEqual("", SavedGameState.FBAccessToken);
        // Logging out makes the manager's next profile query fail, which clears the saved token
        // and re-enables the button within five frames.
        FB.Logout();
        Engine.Step(5);
        Assert.Equal("", SavedGameState.FBAccessToken);
        Assert.True(m.Button.GetComponent<UIButton>().enabled);
    }

    [Fact]
    public void AchievementsAreKeptAtTheirPercentageWhileNobodyIsSignedIn()
    {
        SocialSyncManager sync = new GameObject("SocialSync").AddComponent<SocialSyncManager>();
        // AddToAchievement counts progress against a goal: 1 of 3 gives 33.33 percent, and 5 of 3
        // is capped at 100.
        Assert.Equal(100f / 3, sync.AddToAchievement(Achievement.Joke_Revive3, 1, 3), 3);
        Assert.Equal(100, sync.AddToAchievement(Achievement.Joke_Revive3, 5, 3));
        sync.GiveAchievement("Winx_Musa");
        sync.GiveAchievement("Winx_Aisha");
        // CheckAchievements derives achievements from the save: this currency gives Buy_Gems and
        // owning Bloom gives Winx_Bloom. It returns true when it awards something, and false on
        // the second call, which has nothing new.
        SavedGameState.AddCurrency(10, true);
        SavedGameState.BuyFairy(WinxFairy.Bloom, 0);
        Assert.True(sync.CheckAchievements());
        Assert.False(sync.CheckAchievements());
        GameObject services = new GameObject("GameServices");
        services.AddComponent<GameServicesButton>();
        // Clicking the game services button with nobody signed in must not log an error.
        Click(services);

        Restart();
        // After the restart, the kept percentages are read back from the save; Stella was never
        // owned, so Winx_Stella is 0.
        foreach (Achievement a in new[] { Achievement.Joke_Revive3, Achievement.Winx_Musa, Achievement.Winx_Bloom, Achievement.Buy_Gems })
            Assert.Equal(100, SavedGameState.GetAchievement(a));
        Assert.Equal(0, SavedGameState.GetAchievement(Achievement.Winx_Stella));
    }

    [Fact]
    public void AnalyticsLogsTheSceneAndButtonClicks()
    {
        UIToggle toggle = null;
        Engine.RegisterScene("MainMenu", () =>
        {
            new GameObject("Analytics").AddComponent<AnalyticsLogScene>().StartSession = true;
            new GameObject("btnPlay").AddComponent<ButtonAnalytics>().IncludeSceneName = true;
            ButtonAnalytics music = new GameObject("Music").AddComponent<ButtonAnalytics>();
            toggle = new GameObject("MusicToggle").AddComponent<UIToggle>();
            // The toggle calls the Music button's OnClick through onChange, so its log entry ends
            // in 1 where the plain button's entry ends in 0.
            toggle.onChange.Add(new EventDelegate(music, "OnClick"));
        });
        Application.LoadLevel("MainMenu");
        Engine.Step();
        var logged = GoogleAnalytics.instance.Logged;
        Assert.Contains("Screen MainMenu / session start", logged);
        Click(GameObject.Find("btnPlay"));
        // IncludeSceneName appends the scene to the button's name, giving btnPlay.MainMenu.
        Assert.Equal("Event UI / Click / btnPlay.MainMenu / 0", logged[logged.Count - 1]);
        Click(toggle.gameObject);
        Assert.Equal("Event UI / Click / Music / 1", logged[logged.Count - 1]);
    }

    [Fact]
    public void DebugButtonsAddGemsAndResetTheSaveTheStoreAndUsedCoupons()
    {
        // GIFT50 is stored as already used, so the test can show that the reset clears used
        // coupons.
        PlayerPrefs.SetString("WebServiceManager.Coupons", "GIFT50");
        m_server.AddGemsCoupon("GIFT50", 50);
        WebServiceManager web = StartManager();
        GameObject add = new GameObject("AddGems");
        add.AddComponent<TestAddNGems>();
        Click(add);
        Click(add);
        // Each click of TestAddNGems adds 10 gems.
        Assert.Equal(20, SavedGameState.Balance);

        SavedGameState.BuyFairy(WinxFairy.Bloom, 0);
        Unibiller.MarkPaid("com.alnero.abyss.gems_small");
        // The reset clears the save, the store's paid marks and the used coupons; the restart then
        // reloads from the cleared state.
        new GameObject("Reset").AddComponent<TestResetGameState>().DoIt();
        Restart();
        Assert.Equal(0, SavedGameState.Balance);
        Assert.False(SavedGameState.FairyIsUnlocked(WinxFairy.Bloom));
        bool cancelled = false;
        Action<PurchasableItem> onCancel = item => cancelled = true;
        Unibiller.onPurchaseCancelled += onCancel;
        // With the paid mark gone, the store cancels the purchase inside this call and raises
        // onPurchaseCancelled.
        Unibiller.initiatePurchase("com.alnero.abyss.gems_small");
        Unibiller.onPurchaseCancelled -= onCancel;
        Assert.True(cancelled);

        CouponValue? coupon = null;
        web.CouponCodeEvent = c => coupon = c;
        // Because the coupon is no longer listed as used, the server is asked and returns a GEMS
        // coupon.
        web.CheckCouponCode("GIFT50");
        StepUntil(() => coupon != null);
        Assert.Equal(CouponType.GEMS, coupon.Value.Type);
    }

    [Fact]
    public void MoreGamesOpensTheStoreAddressAndBackQuits()
    {
        MoreGamesButton more = new GameObject("MoreGames").AddComponent<MoreGamesButton>();
        more.PlayURL = "market://dev";
        more.KindleURL = "amzn://dev";
        Click(more.gameObject);
        Assert.Equal("market://dev", Application.openedURL);
        // Setting the manufacturer field switches the button to KindleURL.
        AndroidJavaClass.Fields["android.os.Build.MANUFACTURER"] = "Amazon";
        Click(more.gameObject);
        Assert.Equal("amzn://dev", Application.openedURL);

        new GameObject("Back").AddComponent<AndroidQuitOnBack>();
        Engine.Step();
        Assert.False(Application.quitting);
        // AndroidQuitOnBack checks the escape key each frame and quits the application when the
        // key is pressed.
        Input.PressKey("escape");
        Engine.Step();
        Assert.True(Application.quitting);
    }
}
