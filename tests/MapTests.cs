/*
 * Checks the level map scene and the moves from it into a level, the main menu and the shop. The
 * constructor marks tutorials as seen, clears the selected level and registers builders for
 * LevelMap, Game and an empty MainMenu; the map and game builders store their results in m_map and
 * m_game. Helpers open the map, find a marker by level id, read which of a marker's children are
 * active, count its stars and click it by sending OnClick. Tests cover locks and stars, a patched
 * layout read under a comma-decimal culture, levels unlocked ahead of progress, finishing and
 * failing runs, the boss popup and shop, and Facebook portraits fed by a local game server.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

public class MapTests : TestHost
{
    LevelMapManager m_map;
    Game m_game;

    public MapTests()
    {
        SavedGameState.Tutorials = "1";
        SavedGameState.SelectedLevelNumber = 0;
        Engine.RegisterScene("LevelMap", () => m_map = MapScene.Build());
        // The game is built with -1 here, and the tests read the level number from m_game after a
        // marker click has chosen it.
        Engine.RegisterScene("Game", () => m_game = GameScene.Build(-1));
        Engine.RegisterScene("MainMenu", () => { });
    }

    public override void Dispose()
    {
        // Facebook state is cleared before the base cleanup, so a local user set by one test is
        // not carried into the next.
        FB.SetLocalUser(null, null, null);
        FB.Logout();
        base.Dispose();
    }

    void OpenMap()
    {
        Application.LoadLevel("LevelMap");
        Engine.Step(2);
    }

    LevelMarker Marker(string id)
    {
        // First throws if no marker has the given id.
        return m_map.Markers.First(m => m.MapEntry.LevelId == id);
    }

    static bool Shown(LevelMarker marker, string child)
    {
        return marker.transform.Find(child).gameObject.activeSelf;
    }

    static int Stars(LevelMarker marker)
    {
        // Counts the active children Star0, Star1 and Star2; saved stars {true, false, true} give
        // 2.
        return Enumerable.Range(0, 3).Count(i => Shown(marker, "Star" + i));
    }

    void Click(LevelMarker marker)
    {
        marker.SendMessage("OnClick");
        // Six steps after the click give a scene change time to happen before callers check the
        // loaded level.
        Engine.Step(6);
    }

    void Run(Func<bool> until)
    {
        // The cap is fixed at 30 * 120 = 3600 steps, and reaching it does not fail, so callers
        // assert the condition afterwards.
        for (int i = 0; i < 30 * 120 && !until(); i++)
        {
            Engine.Step();
            GameScene.Touch();
        }
    }

    [Fact]
    public void TheMapShowsEachLevelWithItsLockAndSavedStarsAndALockedLevelCannotBeChosen()
    {
        SavedGameState.SetStarsForLevel("111", new bool[] { true, false, true });
        // With HighestLevelIndex 1 the first two markers are unlocked and the other two locked.
        SavedGameState.HighestLevelIndex = 1;
        OpenMap();

        Assert.Equal(new[] { "111", "112", "113", "201" }, m_map.Markers.Select(m => m.MapEntry.LevelId));
        // LevelNum counts from 1 in map order, while LevelId is the level's own id.
        Assert.Equal(new[] { 1, 2, 3, 4 }, m_map.Markers.Select(m => m.LevelNum));
        Assert.Equal("BossLvlMarker(Clone)", Marker("201").name);
        Assert.Equal(new Vector3(100, -40, 0), Marker("113").transform.localPosition);
        Assert.Equal(new[] { false, false, true, true }, m_map.Markers.Select(m => Shown(m, "Lock")));
        // Stars {true, false, true} show two stars on 111; the other levels have none saved.
        Assert.Equal(new[] { 2, 0, 0, 0 }, m_map.Markers.Select(Stars));

        // Clicking the locked 113 leaves the map loaded, while the unlocked 112 starts its game.
        Click(Marker("113"));
        Assert.Equal("LevelMap", Application.loadedLevelName);
        Click(Marker("112"));
        Assert.Equal(112, m_game.m_levelNo);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void APatchedMapWithFractionalPlacesIsReadTheSameOnACommaDecimalDevice()
    {
        string patch = Path.Combine(Application.dataPath, "patch");
        CultureInfo culture = CultureInfo.CurrentCulture;
        Directory.CreateDirectory(patch);
        try
        {
            // The patch places 111 at dot-decimal coordinates, and the current culture is switched
            // to de-DE, whose decimal mark is a comma; getting -300.5 and -200.25 back shows the
            // numbers are read the same under either culture.
            File.WriteAllText(Path.Combine(patch, "level_map.txt"), "111,-300.5,-200.25\n");
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            OpenMap();
            Assert.Equal(new Vector3(-300.5f, -200.25f, 0), Marker("111").transform.localPosition);
        }
        finally
        {
            // Runs in finally so the culture and the patch directory are restored even when an
            // assert throws, since either would change later tests.
            CultureInfo.CurrentCulture = culture;
            Directory.Delete(patch, true);
        }
    }

    [Fact]
    public void ALevelOpenedAheadOfProgressCanBeChosen()
    {
        // Unlocking 113 while the highest level index is still 0 leaves 112 as the only locked
        // marker of the first three.
        SavedGameState.UnlockLevel("113", 0);
        OpenMap();
        Assert.Equal(new[] { false, true, false }, m_map.Markers.Take(3).Select(m => Shown(m, "Lock")));
        Click(Marker("113"));
        Assert.Equal(113, m_game.m_levelNo);
        // SelectedLevelNumber holds the map position, 3, not the id 113.
        Assert.Equal(3, SavedGameState.SelectedLevelNumber);
    }

    [Fact]
    public void AChosenLevelIsPlayedAndBackReturnsToTheMapWithItsStars()
    {
        OpenMap();
        Click(Marker("111"));
        Assert.Equal(111, m_game.m_levelNo);
        GameScene.Click("Pause Menu/imgRewardPanel/btnPlay");
        Run(() => m_game.CurrentGameMode == Game.GameMode.Tally);

        GameScene.Click("Pause Menu/imgRewardPanel/btnContinueMap");
        Engine.Step(2);
        Assert.Equal("LevelMap", Application.loadedLevelName);
        // After finishing 111 the map shows all three of its stars and 112 unlocked.
        Assert.Equal(3, Stars(Marker("111")));
        Assert.False(Shown(Marker("112"), "Lock"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void AFailedRunIsCountedForTheChosenLevelAndMainMenuLeavesTheGame()
    {
        // An index of 2 unlocks 113, the third marker, so it can be played.
        SavedGameState.HighestLevelIndex = 2;
        OpenMap();
        Click(Marker("113"));
        GameScene.Click("Pause Menu/imgRewardPanel/btnPlay");
        GameObject revive = GameScene.UI("pnlRevive");
        // Runs until the revive panel appears, which is the failed run; the assert that follows
        // catches a cap that ran out first.
        Run(() => revive.activeSelf);
        Assert.True(revive.activeSelf);

        // Declining revival goes straight to Tally and records a first failure at level number 3,
        // the map position of 113.
        m_game.btnNoRevivePressed();
        Assert.Equal(Game.GameMode.Tally, m_game.CurrentGameMode);
        Assert.Equal(3, SavedGameState.HighestFailedLevelNum);
        Assert.Equal(1, SavedGameState.HighestLevelFailCount);

        GameScene.Click("Pause Menu/imgRewardPanel/btnMainMenu");
        Engine.Step(2);
        Assert.Equal("MainMenu", Application.loadedLevelName);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void TheBossMarkerAsksToConfirmAndPlaysTheBossWithTokensAndOpensTheShopWithout()
    {
        // With the boss unlocked and one token, the boss marker shows no lock.
        SavedGameState.BossLevelUnlocked = 1;
        SavedGameState.BossLevel = 2;
        SavedGameState.BossTokens = 1;
        OpenMap();
        BossConfirmPopup popup = GameObject.Find("EnterBossBattlePopup").GetComponent<BossConfirmPopup>();
        Assert.False(Shown(Marker("201"), "Lock"));

        Click(Marker("201"));
        Assert.True(popup.m_pnlPopup.gameObject.activeSelf);
        // The title ends in 3 while BossLevel is 2.
        Assert.Equal("Tritannus 3", popup.m_lblTitle.text);
        popup.PlayBossBattle();
        Engine.Step(6);
        Assert.Equal(201, m_game.m_levelNo);

        // With no tokens the same click skips the popup, opens the shop panel and leaves the map
        // loaded.
        SavedGameState.BossTokens = 0;
        OpenMap();
        popup = GameObject.Find("EnterBossBattlePopup").GetComponent<BossConfirmPopup>();
        Click(Marker("201"));
        Assert.False(popup.m_pnlPopup.gameObject.activeSelf);
        Assert.True(GameObject.Find("UI Root/ShopPanel").GetComponent<ShopPanel>().ShopUI.activeSelf);
        Assert.Equal("LevelMap", Application.loadedLevelName);
    }

    [Fact]
    public void FacebookPortraitsAppearOnTheMarkersOfTheLevelsTheirScoresReachedAndStayOnReturn()
    {
        string url;
        // The game server and the image server both stay up for the whole test and are disposed
        // together at the end.
        using (GameServer.GameServer server = new GameServer.GameServer())
        using (Serve(new byte[] { 1, 2, 3, 4 }, out url))
        {
            server.Start();
            // The local user and three friends each get an image url on the served address.
            FB.SetLocalUser("1001", "Ann Lee", "Ann", url + "ann.jpg");
            FB.AddLocalFriend("1002", "Bob Ray", "Bob", url + "bob.jpg");
            FB.AddLocalFriend("1003", "Cid Fox", "Cid", url + "cid.jpg");
            FB.AddLocalFriend("1004", "Dee Ash", "Dee", url + "dee.jpg");
            // The component is added while its object is inactive, so ServerUrl is set before the
            // component is enabled by the SetActive(true) that follows.
            GameObject web = new GameObject("WebServiceManager");
            web.SetActive(false);
            web.AddComponent<WebServiceManager>().ServerUrl = server.Url;
            web.SetActive(true);
            int posted = 0;
            // Posts scores of 2, 2 and 3 for the first three users and none for the fourth;
            // StepUntil waits until all three callbacks have run.
            WebServiceManager.instance.PostScore(r => posted++, "abysslevel", "1001", 2);
            WebServiceManager.instance.PostScore(r => posted++, "abysslevel", "1002", 2);
            WebServiceManager.instance.PostScore(r => posted++, "abysslevel", "1003", 3);
            StepUntil(() => posted == 3);

            OpenMap();
            // FacebookManager is added only after the map is open, so the portraits are filled in
            // on markers that already exist.
            FacebookManager facebook = web.AddComponent<FacebookManager>();
            // Reads the material of portrait slot p on the marker of the given level.
            Func<string, int, Material> portrait = (id, p) => Marker(id).transform.Find("Portraits/Portrait" + p).GetComponent<Renderer>().material;
            StepUntil(() => portrait("112", 1).mainTexture != null && portrait("113", 0).mainTexture != null);

            Assert.NotNull(portrait("112", 1).mainTexture);
            Assert.NotNull(portrait("113", 0).mainTexture);
            // Score 2 lists two players at level number 2, whose marker is 112; score 3 lists one
            // at 113; the friend with no score is listed at 0.
            Assert.Equal(new[] { "Ann", "Bob" }, facebook.getPlayerList(2).Select(f => f.FirstName));
            Assert.Equal("Cid", facebook.getPlayerList(3).Single().FirstName);
            Assert.Equal("Dee", facebook.getPlayerList(0).Single().FirstName);
            Assert.Contains("Event Facebook / Login /  / 3", GoogleAnalytics.instance.Logged);
            // Assert.Same checks that each portrait shows the player's own texture object.
            Assert.Same(facebook.getPlayerList(2)[0].Image, portrait("112", 0).mainTexture);
            Assert.Same(facebook.getPlayerList(2)[1].Image, portrait("112", 1).mainTexture);
            Assert.Same(facebook.getPlayerList(3)[0].Image, portrait("113", 0).mainTexture);
            // Level 111 has no players and 113 only one, so those portrait slots stay empty.
            Assert.Null(portrait("111", 0).mainTexture);
            Assert.Null(portrait("113", 1).mainTexture);

            // Reopening the map shows the portraits again without any stepping.
            OpenMap();
            Assert.Same(facebook.getPlayerList(2)[1].Image, portrait("112", 1).mainTexture);
            Assert.Empty(Engine.Errors);
        }
    }
}
