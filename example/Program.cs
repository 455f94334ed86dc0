// The start: a console host that plays Unity's part for the game's scripts. It builds the few
// scene objects the game's own code walks to (the prefab and scenes are not shipped), registers
// the scenes, runs frames, presses the buttons and keys a player would, and prints what the game
// shows. Usage:
//   dotnet run --project example -- [level]    plays a level (default: the saved choice)
//   dotnet run --project example -- map level  starts on the level map and picks that level
using System;
using System.Linq;
using UnityEngine;

static class Program
{
    static Game s_game;
    static LevelMapManager s_map;

    static int Main(string[] args)
    {
        bool fromMap = args.Length > 0 && args[0] == "map";
        int level = args.Length > (fromMap ? 1 : 0) ? int.Parse(args[fromMap ? 1 : 0]) : -1;
        Engine.RegisterScene("Game", () => s_game = GameScene.Build(fromMap ? -1 : level));
        Engine.RegisterScene("LevelMap", () => s_map = MapScene.Build());
        Engine.RegisterScene("MainMenu", () => { });

        // The main menu leaves the game's web client behind for every later scene; it talks to
        // the server stand-in on this machine.
        GameServer.GameServer server = new GameServer.GameServer();
        server.Start();
        GameObject web = new GameObject("WebServiceManager");
        web.SetActive(false);
        web.AddComponent<WebServiceManager>().ServerUrl = server.Url;
        web.SetActive(true);
        try
        {
            return Run(fromMap, level);
        }
        finally
        {
            server.Stop();
        }
    }

    static int Run(bool fromMap, int level)
    {
        // A boss level is reached only as a player reaches it: through its marker on the map.
        Application.LoadLevel("LevelMap");
        Engine.Step(2);
        LevelMarker marker = s_map.Markers.FirstOrDefault(m => m.MapEntry.LevelId == level.ToString());
        if (!fromMap && !(marker is BossLevelMarker))
        {
            Application.LoadLevel("Game");
            return Play() ? 0 : 1;
        }
        ShowMap();
        if (marker == null)
        {
            Console.WriteLine("Level " + level + " is not on the map");
            return 1;
        }
        Console.WriteLine("Clicking the marker of level " + level);
        marker.SendMessage("OnClick");
        if (Application.loadedLevelName != "Game")
        {
            Console.WriteLine("The level is locked (boss tokens " + SavedGameState.BossTokens + ")");
            return 1;
        }
        if (!Play())
        {
            return 1;
        }
        GameScene.Click("Pause Menu/imgRewardPanel/btnContinueMap");
        Engine.Step(2);
        Console.WriteLine("Back on the " + Application.loadedLevelName);
        ShowMap();
        return 0;
    }

    static void ShowMap()
    {
        foreach (LevelMarker marker in s_map.Markers)
        {
            Console.WriteLine(string.Format("  marker {0} (level {1}): {2}, stars {3}", marker.LevelNum, marker.MapEntry.LevelId,
                marker.transform.Find("Lock").gameObject.activeSelf ? "locked" : "open",
                Enumerable.Range(0, 3).Count(i => marker.transform.Find("Star" + i).gameObject.activeSelf)));
        }
    }

    /// <summary>Plays the loaded level to its tally as a player would.</summary>
    static bool Play()
    {
        string shown = "";
        for (int frame = 0; frame < 30 * 300; frame++)
        {
            Engine.Step();
            GameScene.Touch();
            Game.GameMode mode = s_game.CurrentGameMode;
            if (s_game.CurrentLoadingPhase == Game.LoadingPhase.Complete && mode == Game.GameMode.ChallengeScreen && shown != "challenges")
            {
                shown = "challenges";
                Console.WriteLine("Level " + GameScene.Label("Pause Menu/imgChallengeBackground/lblLevelName"));
                for (int i = 0; i < 3; i++)
                {
                    Console.WriteLine("  challenge " + (i + 1) + ": " + GameScene.Label("Pause Menu/imgChallengeBackground/imgStarsBackground/lblStar" + i + "Container/lblStar" + i).Replace("\n", " ").Trim());
                }
                GameScene.Click("Pause Menu/imgRewardPanel/btnPlay");
                Console.WriteLine("Play pressed");
            }
            else if (mode == Game.GameMode.Normal)
            {
                // Steer as a player would: swipe up when the tutorial asks.
                if (GameScene.UI("TutorialManager/TutorialPopup").activeSelf)
                {
                    Input.PressKey("w");
                    Console.WriteLine("  tutorial: " + GameScene.Label("TutorialManager/TutorialPopup/PopupTitle") + " - swiped up");
                }
                if (frame % 60 == 0)
                {
                    Console.WriteLine(string.Format("  {0,5:F1}s  gems {1}  extra lives {2}  clock {3}", Time.time, GameScene.Label("HUD/imgGemsBack/lblGems"), GameScene.Lives(), GameScene.Label("HUD/imgClock/lblClock")));
                }
            }
            else if (mode == Game.GameMode.Reviving && GameScene.UI("pnlRevive").activeSelf)
            {
                Console.WriteLine("  out of lives: revive costs " + GameScene.Label("pnlRevive/imgBackground/lblReviveCost") + " gems, declined");
                s_game.SendMessage("btnNoRevivePressed");
            }
            else if (mode == Game.GameMode.Tally && shown != "tally")
            {
                shown = "tally";
                Engine.Step(60);
                Console.WriteLine("Tally: " + GameScene.Label("Pause Menu/imgChallengeBackground/lblLevelName"));
                bool[] stars = SavedGameState.GetStarsForLevel(s_game.m_levelNo.ToString());
                Console.WriteLine("  stars earned: " + stars.Count(s => s) + " (" + string.Join(" ", stars.Select(s => s ? "*" : "-")) + ")");
                Console.WriteLine("  gems this run: " + GameScene.Label("Pause Menu/imgRewardPanel/imgGemNew/lblGemsNew"));
                Console.WriteLine("  balance: " + SavedGameState.Balance);
                Console.WriteLine("  highest level reached: " + SavedGameState.HighestLevelIndex);
                return true;
            }
        }
        Console.WriteLine("The run did not reach the tally (mode " + s_game.CurrentGameMode + ")");
        return false;
    }
}
