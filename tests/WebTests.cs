/*
 * Runs WebServiceManager, CouponPanel, purchase verification and BossResetManager against a local
 * GameServer that each test starts with one gems coupon and one cheat coupon. Each test drives the
 * engine with Step or StepUntil and reads results from labels, events, SavedGameState, the console
 * or the analytics log. Some tests stop the server partway through to force the unreachable path.
 * Dispose tears down the host before the server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Alnero;
using UnityEngine;
using Xunit;

public class WebTests : TestHost
{
    readonly GameServer.GameServer m_server = new GameServer.GameServer();

    public WebTests()
    {
        m_server.Start();
        // GIFT50 pays 50 gems and LANGS toggles the LANGUAGES cheat. The tests enter them in other
        // cases and with spaces, so codes must match regardless of case and surrounding blanks.
        m_server.AddGemsCoupon("GIFT50", 50);
        m_server.AddCheatCoupon("LANGS", "LANGUAGES");
    }

    public override void Dispose()
    {
        base.Dispose();
        m_server.Dispose();
    }

    WebServiceManager StartManager(string url = null)
    {
        GameObject go = new GameObject("WebServiceManager");
        // ServerUrl is assigned while the object is inactive, so the manager sees the right URL
        // when it becomes enabled. A null url means the local server.
        go.SetActive(false);
        WebServiceManager manager = go.AddComponent<WebServiceManager>();
        manager.ServerUrl = url ?? m_server.Url;
        go.SetActive(true);
        return manager;
    }

    static CouponPanel MakePanel()
    {
        GameObject go = new GameObject("CouponPanel");
        go.SetActive(false);
        UIInput input = go.AddComponent<UIInput>();
        CouponPanel panel = go.AddComponent<CouponPanel>();
        // The panel's coupon label doubles as the input's label, so the typed code is what the
        // panel reads when Submit runs from onSubmit.
        panel.CouponLabel = input.label = new GameObject("Label").AddComponent<UILabel>();
        panel.MessageLabel = new GameObject("Message").AddComponent<UILabel>();
        panel.OKButton = new GameObject("OK");
        input.onSubmit.Add(new EventDelegate(panel, "Submit"));
        return panel;
    }

    /// <summary>
    /// Pressing return fires onSubmit, and one step lets Submit run. The wait then skips the
    /// interim "Checking..." text and returns the final message, such as "Invalid code" or "You got
    /// 50 gems!".
    /// </summary>
    static string Redeem(CouponPanel panel, string code)
    {
        panel.Open();
        panel.GetComponent<UIInput>().value = code;
        Input.PressKey("return");
        Engine.Step();
        StepUntil(() => panel.MessageLabel.text != "Checking...");
        return panel.MessageLabel.text;
    }

    [Fact]
    public void GemsCouponPaysOnceAndStaysUsedAfterARestart()
    {
        StartManager();
        CouponPanel panel = MakePanel();
        Assert.Equal("You got 50 gems!", Redeem(panel, " gift50"));
        Assert.Equal(50, SavedGameState.Balance);
        // After a success the panel must still be open at step 140 and closed by step 151, so its
        // auto-close falls in that window.
        Engine.Step(140);
        Assert.True(panel.gameObject.activeSelf);
        Engine.Step(11);
        Assert.False(panel.gameObject.activeSelf);
        Assert.Equal("Code already used", Redeem(panel, "GIFT50"));

        // After a reset and restart, the code still reports as used and the balance stays 50.
        // Redemption is therefore remembered across sessions and never pays twice.
        Engine.Reset();
        Restart();
        StartManager();
        Assert.Equal("Code already used", Redeem(MakePanel(), "GIFT50"));
        Assert.Equal(50, SavedGameState.Balance);
    }

    [Fact]
    public void UnknownCodeIsInvalidAndAnUnreachableServerIsAWebError()
    {
        StartManager();
        CouponPanel panel = MakePanel();
        Assert.Equal("Invalid code", Redeem(panel, "NOPE"));
        // With the server stopped, the same valid code yields the web-error message and no gems.
        m_server.Stop();
        Assert.Equal("Cannot reach the server", Redeem(panel, "GIFT50"));
        Assert.Equal(0, SavedGameState.Balance);
    }

    [Fact]
    public void BlankCodesAreInvalidWithoutAskingTheServer()
    {
        WebServiceManager manager = StartManager();
        CouponPanel panel = MakePanel();
        Assert.Equal("Enter your code", Redeem(panel, "  "));
        // A blank entry is rejected locally and leaves the OK button active so the player can try
        // again.
        Assert.True(panel.OKButton.activeSelf);

        // With the server stopped and no steps taken, whitespace, empty and null codes each still
        // raise INVALID at once. That shows blanks are answered without any request.
        m_server.Stop();
        List<CouponValue> results = new List<CouponValue>();
        manager.CouponCodeEvent += results.Add;
        manager.CheckCouponCode("  ");
        manager.CheckCouponCode("");
        manager.CheckCouponCode(null);
        Assert.Equal(new[] { CouponType.INVALID, CouponType.INVALID, CouponType.INVALID }, results.ConvertAll(r => r.Type));
    }

    [Fact]
    public void CheatCouponTurnsTheCheatOnThenOff()
    {
        StartManager();
        CouponPanel panel = MakePanel();
        // Redeeming the same code twice flips the cheat on, then off. Neither redemption pays
        // gems.
        Assert.Equal("All languages on", Redeem(panel, "langs"));
        Assert.True(CheatManager.isActive(Cheat.LANGUAGES));
        Assert.Equal("All languages off", Redeem(panel, "LANGS"));
        Assert.False(CheatManager.isActive(Cheat.LANGUAGES));
        Assert.Equal(0, SavedGameState.Balance);
    }

    [Fact]
    public void SettingsComeFromTheServerForTheCurrentLanguage()
    {
        m_server.SetSettings("en", new Dictionary<string, string> { { "motd", "Hello" } });
        m_server.SetSettings("fr", new Dictionary<string, string> { { "motd", "Bonjour" } });
        // The language is set before the manager starts, so its settings request asks for "fr" and
        // never sees the "en" values.
        Localization.language = "fr";
        WebServiceManager manager = StartManager();
        int events = 0;
        manager.GotSettingsEvent += () => events++;
        // Until the settings arrive, GetSetting returns the supplied default. Afterwards, keys the
        // server lacks still fall back to the default, and GotSettingsEvent fires once.
        Assert.Equal("none", manager.GetSetting("motd", "none"));

        StepUntil(() => manager.SettingsAvailable);
        Assert.Equal("Bonjour", manager.GetSetting("motd", "none"));
        Assert.Equal("default", manager.GetSetting("other", "default"));
        Assert.Equal("fr", manager.SettingsLanguage);
        Assert.Equal(1, events);
    }

    [Fact]
    public void PostedScoresAreReadBackForTheAskedPlayers()
    {
        WebServiceManager manager = StartManager();
        RequestStatus posted = RequestStatus.FAIL_UNKNOWN;
        // Bob gets a score of 75 first, so the later read shows both an earlier score and one
        // posted by TestPutScore.
        manager.PostScore(r => posted = r.Status, "weekly", "bob", 75);
        StepUntil(() => posted == RequestStatus.STATUS_OK);

        TestPutScore run = new GameObject("TestPutScore").AddComponent<TestPutScore>();
        run.Board = "weekly";
        run.PlayerIds = new[] { "ann", "bob", "cid" };
        run.Score = 120;
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        // TestPutScore reports through the console, so output is captured and restored in finally
        // even if the wait times out. The extra step lets lines logged after "GotScores" reach the
        // log.
        Console.SetOut(log);
        try
        {
            StepUntil(() => log.ToString().Contains("GotScores"));
            Engine.Step();
        }
        finally
        {
            Console.SetOut(console);
        }
        string text = log.ToString();
        Assert.Contains("PostedScore STATUS_OK", text);
        Assert.Contains("GotScores STATUS_OK", text);
        Assert.Contains("  ann : 120", text);
        Assert.Contains("  bob : 75", text);
        // cid must not appear in the scores read back, while ann shows 120 and bob keeps 75.
        Assert.DoesNotContain("cid", text);
    }

    static PurchaseEvent Buy(string id, out string receipt)
    {
        // initiatePurchase is treated as completing during the call, since the handler is removed
        // straight afterwards. A null return means no completion event fired.
        receipt = Unibiller.MarkPaid(id);
        PurchaseEvent bought = null;
        Action<PurchaseEvent> done = e => bought = e;
        Unibiller.onPurchaseCompleteEvent += done;
        Unibiller.initiatePurchase(id);
        Unibiller.onPurchaseCompleteEvent -= done;
        return bought;
    }

    static string Verify(WebServiceManager manager, PurchaseEvent purchase)
    {
        string granted = null;
        List<string> logged = GoogleAnalytics.instance.Logged;
        // A rejection is seen as a new analytics entry, so the count beforehand marks where new
        // entries start. The result is "receipt id" when granted, otherwise the newest log line.
        int before = logged.Count;
        manager.VerifyPurchase(purchase, (receipt, item) => granted = receipt + " " + item.Id);
        StepUntil(() => granted != null || logged.Count > before);
        return granted ?? logged[logged.Count - 1];
    }

    [Fact]
    public void PurchaseIsGrantedOnlyWhenTheServerProvesItAcceptedThisReceipt()
    {
        const string id = "com.alnero.abyss.gems_small";
        string receipt;
        WebServiceManager manager = StartManager();
        // A receipt the server has not accepted is refused with FAIL_FORBIDDEN, and the rejection
        // is logged instead of granted.
        Assert.Equal("Event Shop / Reject " + (int)RequestStatus.FAIL_FORBIDDEN + " / " + id + " / 0", Verify(manager, Buy(id, out receipt)));

        PurchaseEvent accepted = Buy(id, out receipt);
        m_server.AcceptReceipt(receipt);
        Assert.Equal(receipt + " " + id, Verify(manager, accepted));

        string url;
        using (Serve(Encoding.UTF8.GetBytes("{\"proof\":\"" + new string('0', 64) + "\"}"), out url))
        {
            Engine.Reset();
            Assert.Equal("Event Shop / Reject Fake / " + id + " / 0", Verify(StartManager(url), accepted));
        }
    }

    BossResetManager StartBossTimer()
    {
        // The static last-check time is cleared so a check from an earlier test does not carry
        // into this timer.
        WebServiceManager.m_lastTimeCheck = DateTime.MinValue;
        BossResetManager timer = new GameObject("BossReset").AddComponent<BossResetManager>();
        timer.TimeUrl = m_server.Url + "/app/multi/time";
        timer.m_lblTimeRemaining = new GameObject("TimeLeft").AddComponent<UILabel>();
        return timer;
    }

    [Fact]
    public void BossTimerShowsTheTimeLeftAndResetsTheBossAtTheResetTime()
    {
        SavedGameState.BossLevelUnlocked = 1;
        SavedGameState.BossLevel = 3;
        SavedGameState.BossTokens = 35;
        SavedGameState.DateBossReset = DateTime.Now.AddHours(2).AddMinutes(30);
        BossResetManager timer = StartBossTimer();
        StepUntil(() => timer.m_lblTimeRemaining.text != "");
        Assert.True(timer.m_lblTimeRemaining.gameObject.activeSelf);
        TimeSpan left = TimeSpan.Parse(timer.m_lblTimeRemaining.text);
        // The reset was set 2h30m ahead, which is 9000 seconds. The parsed label may be up to 5
        // seconds lower for elapsed time, or up to 2 seconds higher.
        Assert.InRange(left.TotalSeconds, 2.5 * 3600 - 5, 2.5 * 3600 + 2);
        Assert.Equal(3, SavedGameState.BossLevel);

        SavedGameState.DateBossReset = DateTime.Now.AddSeconds(1);
        StepUntil(() => SavedGameState.BossLevel == 0, 5);
        Engine.Step();
        // When the reset time passes, the boss level drops to 0, tokens go from 35 to 45, and the
        // next reset is scheduled about 20 hours ahead, so the label reads 19:59:xx.
        Assert.Equal(45, SavedGameState.BossTokens);
        Assert.InRange((SavedGameState.DateBossReset - DateTime.Now).TotalHours, 19.99, 20.01);
        Assert.StartsWith("19:59:", timer.m_lblTimeRemaining.text);

        SavedGameState.DateBossReset = DateTime.Now.AddSeconds(1);
        StepUntil(() => SavedGameState.BossTokens != 45, 5);
        // A second reset takes tokens from 45 to 50, not 55.
        Assert.Equal(50, SavedGameState.BossTokens);
    }

    [Fact]
    public void BossTimerStaysHiddenAndResetsNothingUntilABossLevelIsUnlocked()
    {
        SavedGameState.BossLevel = 3;
        SavedGameState.BossTokens = 5;
        BossResetManager timer = StartBossTimer();
        // Steps for half a second with a condition that never holds, giving the timer time to act
        // while no boss level is unlocked.
        StepUntil(() => false, 0.5);
        Assert.False(timer.m_lblTimeRemaining.gameObject.activeSelf);
        Assert.Equal(3, SavedGameState.BossLevel);
        Assert.Equal(5, SavedGameState.BossTokens);

        SavedGameState.BossLevelUnlocked = 1;
        StepUntil(() => timer.m_lblTimeRemaining.text != "", 5);
        Assert.True(timer.m_lblTimeRemaining.gameObject.activeSelf);
    }
}
