/*
 * Tests the rewarded-video popup: whether it appears, what it says with and without a ready video,
 * and that watching a video adds gems. BuildAds lays out the popup, and each test then drives a
 * shop or VideoAdsButton through it with Click and Engine.Step. The checks go through the popup's
 * label and buttons and through SavedGameState. Platform, language and AdColony state are static,
 * so Dispose restores them after every test.
 */
using UnityEngine;
using Xunit;
using static ShopTests;

public class VideoAdTests : TestHost
{
    const string Zone = "YOUR_ADCOLONY_ZONE_ID";
    readonly RuntimePlatform m_platform = Application.platform;
    readonly SystemLanguage m_language = Application.systemLanguage;

    /// <summary>
    /// Engine errors are checked first. The static cleanup sits in finally so it still runs when
    /// that assertion fails, and the next test does not start on Android with a stale V4VC
    /// callback.
    /// </summary>
    public override void Dispose()
    {
        try
        {
            Assert.Empty(Engine.Errors);
        }
        finally
        {
            AdColony.OnV4VCResult = null;
            AdColony.ShowV4VC(false, Zone);
            Application.platform = m_platform;
            Application.systemLanguage = m_language;
            base.Dispose();
        }
    }

    /// <summary>
    /// Turns line breaks into spaces and trims, so assertions compare the words wherever the label
    /// happens to break lines.
    /// </summary>
    static string Shown(UILabel label)
    {
        return label.text.Replace('\n', ' ').Trim();
    }

    class Ads
    {
        public GameObject Popup, Yes, Dismiss;
        public UILabel Text;
    }

    // The video popup as the scene holds it, on an Android player in a language with ads.
    static Ads BuildAds()
    {
        Application.platform = RuntimePlatform.Android;
        Application.systemLanguage = SystemLanguage.Russian;
        Ads a = new Ads();
        GameObject go = new GameObject("VideoAdManager");
        // The object stays inactive until the popup, label and buttons are attached, so the
        // manager is enabled only after its whole hierarchy exists.
        go.SetActive(false);
        VideoAdManager manager = go.AddComponent<VideoAdManager>();
        a.Popup = Child(go, "GeneralPopup");
        a.Popup.AddComponent<UISprite>();
        a.Text = Label(a.Popup, "PopupDescription");
        a.Text.gameObject.AddComponent<DelayedTextWrapper>();
        a.Yes = Button(a.Popup, "btnpopupVideoYes", manager.PlayVideoConfirmed);
        Button(a.Popup, "btnpopupVideoNo", manager.CloseRewardPopup);
        a.Dismiss = Button(a.Popup, "btnpopupVideoDismiss", manager.CloseRewardPopup);
        go.SetActive(true);
        return a;
    }

    [Fact]
    public void FreeGemsWithoutAVideoShowsTheNoVideoPopup()
    {
        Ads a = BuildAds();
        Shop s = BuildShop();
        GameObject free = Button(s.Panel.ShopUI, "btnFreeGems", s.Panel.PlayVideosForGems);
        Click(s.Toggle);
        Click(free);
        // Two steps give the shop's request time to open the popup. With no video marked ready,
        // Yes stays hidden and only the message and Dismiss are offered.
        Engine.Step(2);
        Assert.True(a.Popup.activeSelf && !a.Yes.activeSelf);
        Assert.Equal("No video right now", Shown(a.Text));
        Click(a.Dismiss);
        Assert.False(a.Popup.activeSelf);
    }

    [Fact]
    public void AReadyVideoShowsTheButtonAndWatchingItAddsTheRewardGems()
    {
        Ads a = BuildAds();
        // Marks a video ready in the zone with a reward of 25, which appears later in the popup
        // text and the balance.
        AdColony.SetVideoReady(Zone, 25);
        GameObject go = new GameObject("VideoAdsButton");
        UIWidget container = go.AddComponent<UIWidget>();
        GameObject shown = Child(go, "objButtonContainer");
        VideoAdsButton button = go.AddComponent<VideoAdsButton>();
        EventDelegate.Add(go.AddComponent<UIButton>().onClick, button.PlayVideoAd);
        // Forty steps give the button time to notice the ready video and reach full alpha before
        // it is checked.
        Engine.Step(40);
        Assert.True(shown.activeSelf);
        Assert.Equal(1f, container.alpha);

        Click(button);
        Engine.Step(2);
        Assert.Equal("Watch a video for 25 gems?", Shown(a.Text));
        Click(a.Yes);
        Engine.Step(2);
        Assert.Equal(25, SavedGameState.Balance);
        // The gems come from a reward and not a purchase, so EverPaid must stay false.
        Assert.False(SavedGameState.EverPaid);
        Assert.True(a.Popup.activeSelf && a.Dismiss.activeSelf && !a.Yes.activeSelf);
        Assert.Equal("You got 25 gems!", Shown(a.Text));
    }
}
