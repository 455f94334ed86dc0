/*
 * Runs whole levels in the engine and checks what they leave behind: Load registers a "Game" scene
 * whose builder stores the built Game in m_game, loads that scene and steps the engine, and Run
 * then steps and touches until a condition holds or a step cap runs out. The tests cover earning
 * stars and gems, changing lanes by key and by swipe, a save-and-reload round trip of level JSON,
 * a section with fewer slices, and the debug menu's level list. Results are read from
 * SavedGameState, from scene objects found by path and from Engine.Errors.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class LevelTests : TestHost
{
    /// <summary>
    /// Filled only by the scene builder registered in Load, so it stays null until the "Game" scene
    /// has been loaded.
    /// </summary>
    Game m_game;

    void Load(int level)
    {
        // The builder runs when the scene loads, which is how m_game gets set, so the registration
        // has to come before LoadLevel.
        Engine.RegisterScene("Game", () => m_game = GameScene.Build(level));
        Application.LoadLevel("Game");
        // Six steps let the loaded scene start before the caller asserts on m_game.
        Engine.Step(6);
    }

    /// <summary>
    /// Stops at the first step where until returns true, or after frames steps; the default is 30 *
    /// 60 = 1800. The condition is checked before each step, so nothing is stepped if it already
    /// holds. Run does not fail when the cap runs out, so callers assert the condition afterwards.
    /// </summary>
    void Run(System.Func<bool> until, int frames = 30 * 60)
    {
        for (int i = 0; i < frames && !until(); i++)
        {
            Engine.Step();
            GameScene.Touch();
        }
    }

    [Fact]
    public void PlayingALevelEarnsItsStarsAndGems()
    {
        SavedGameState.Tutorials = "1";
        Load(111);
        Assert.Equal(Game.GameMode.ChallengeScreen, m_game.CurrentGameMode);
        // The label text may be split over lines, so newlines become spaces before the compare.
        Assert.Equal("Collect 3 gems", GameScene.Label("Pause Menu/imgChallengeBackground/imgStarsBackground/lblStar1Container/lblStar1").Replace("\n", " ").Trim());

        GameScene.Click("Pause Menu/imgRewardPanel/btnPlay");
        Assert.Equal(Game.GameMode.Normal, m_game.CurrentGameMode);
        // The camera flies in along the flythrough during the countdown.
        Transform mount = GameObject.Find("BezierStart/FlythroughController/cameraMountStart").transform;
        Vector3 start = mount.position;
        Engine.Step(60);
        // Moving more than 10 units in 60 steps shows the camera mount is travelling during the
        // countdown.
        Assert.True((mount.position - start).magnitude > 10.0f);
        Assert.True(GameScene.UI("HUD/imgClock").activeSelf);
        Run(() => m_game.CurrentGameMode == Game.GameMode.Tally);

        Assert.Equal(Game.GameMode.Tally, m_game.CurrentGameMode);
        // Finishing level 111 is expected to save all three stars, a balance of 3 and a highest
        // level index of 1.
        Assert.Equal(new bool[] { true, true, true }, SavedGameState.GetStarsForLevel("111"));
        Assert.Equal(3, SavedGameState.Balance);
        Assert.Equal(1, SavedGameState.HighestLevelIndex);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void KeysAndSwipesMoveTheFairyBetweenLanes()
    {
        SavedGameState.Tutorials = "1";
        Load(111);
        GameScene.Click("Pause Menu/imgRewardPanel/btnPlay");
        // Waits, for at most 300 steps, until progress passes 101, so the fairy is running before
        // lanes are tested.
        Run(() => m_game.CurrentProgress > 101, 30 * 10);
        GameObject character = GameObject.Find("GameController/CharacterPlane/CharacterRoot");
        // The starting x is kept as the middle lane to compare against.
        float middle = character.transform.localPosition.x;
        Input.PressKey("d");
        Engine.Step(30);
        // A move of more than 2 units within 30 steps of pressing d counts as a lane change.
        Assert.True(System.Math.Abs(character.transform.localPosition.x - middle) > 2.0f);

        // A mouse swipe to the left, longer than a twelfth of the screen height, comes back.
        Input.mousePosition = new Vector3(500, 300, 0);
        Input.SetMouseButton(0, true);
        Engine.Step();
        // The pointer moves 120 pixels left between press and release; for this to pass the
        // twelfth-of-height rule, the screen must be under 12 * 120 = 1440 pixels tall.
        Input.mousePosition = new Vector3(380, 300, 0);
        Engine.Step();
        Input.SetMouseButton(0, false);
        Engine.Step(30);
        // Ending within 0.1 of the starting x means the fairy is back in the middle lane.
        Assert.True(System.Math.Abs(character.transform.localPosition.x - middle) < 0.1f);
    }

    [Fact]
    public void ASavedLevelLoadsBackAsTheSameCourse()
    {
        // A GameController object is created before the Level is built, and again after
        // Engine.Reset.
        new GameObject("GameController");
        Level level = new Level(901, "saved");
        level.loadJSON(Boomlagoon.JSON.JSONObject.Parse(Resources.Load<TextAsset>("levels/level112").text), null);
        // save writes level 901 under Resources/levels, where it is loaded back as level901 below.
        level.save();
        Engine.Reset();
        new GameObject("GameController");

        Level loaded = new Level(901, "loaded");
        loaded.loadJSON(Boomlagoon.JSON.JSONObject.Parse(Resources.Load<TextAsset>("levels/level901").text), null);
        // The file is deleted before the asserts, so a failing assert does not leave it behind.
        System.IO.File.Delete(Application.dataPath + "/Resources/levels/level901.txt");

        // Comparing the serialized JSON strings checks the whole round trip; level 112 also has
        // five sections on its first path.
        Assert.Equal(level.getJSON().ToString(), loaded.getJSON().ToString());
        Assert.Equal(5, loaded.Paths[0].Sections.Count);
    }

    [Fact]
    public void ASectionWithFewerSlicesInItsDataLoadsTheOnesGiven()
    {
        new GameObject("GameController");
        Level level = new Level(901, "short");
        level.loadJSON(Boomlagoon.JSON.JSONObject.Parse("{\"paths\": [{\"pathID\": 0, \"bossBattle\": false, \"sections\": [{\"sectionTemplate\": 3, \"slices\": [{\"IOs\": []}]}, {\"sectionTemplate\": 4, \"slices\": [{\"IOs\": [{\"slot\": 4, \"id\": 1}]}]}]}]}"), null);

        Assert.Equal(2, level.Paths[0].Sections.Count);
        // Each section is given a single slice, and the second section's slice still loads with a
        // TrackOffset of 120.
        Assert.Equal(120f, level.Paths[0].Sections[1].Slices[0].TrackOffset);
    }

    [Fact]
    public void TheDebugMenuStartsAChosenLevelAndBackShowsTheListAgain()
    {
        // Named children are added to the loaded GameController prefab, so objects with those
        // names exist under the controller built from it.
        GameObject prefab = Resources.Load<GameObject>("Prefabs/GameController");
        foreach (string child in new string[] { "UI Root", "highlightSpell1", "highlightSpell2", "highlightSpell3" })
        {
            new GameObject(child).transform.parent = prefab.transform;
        }
        // A tagged main camera under a cameraMountGame parent is set up by hand before the roots
        // are built.
        GameObject camera = new GameObject("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        camera.transform.parent = new GameObject("cameraMountGame").transform;
        GameScene.BuildRoots();
        new GameObject("Debug Menu").AddComponent<Controller>();
        Engine.Step();
        Assert.Equal(new string[] { "First steps", "Bends and pickups", "Creatures", "Boss" }, GUILayout.Buttons);

        GUILayout.Clicks.Add("Creatures");
        Engine.Step(8);
        Game game = GameObject.Find("GameController").GetComponent<Game>();
        // Choosing "Creatures" starts level 113 at its challenge screen and clears the list of
        // buttons.
        Assert.Equal(113, game.m_levelNo);
        Assert.Equal(Game.GameMode.ChallengeScreen, game.CurrentGameMode);
        Assert.Empty(GUILayout.Buttons);

        // Back is sent as an OnClick message, as the UI would send it; two steps later all four
        // level buttons are listed again.
        GameObject.Find("GameController/UI Root/btnBack").SendMessage("OnClick");
        Engine.Step(2);
        Assert.Equal(4, GUILayout.Buttons.Count);
        Assert.Empty(Engine.Errors);
    }
}
