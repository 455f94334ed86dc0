/*
 * Plays single levels frame by frame and checks pickups, hazards, speed effects, reviving, menus,
 * spells, tutorials and achievements through the HUD, the saved state and the game's mode. Load
 * registers a Game scene that builds the level and then runs an optional action that can change
 * templates or prefabs, loads it and steps six frames; Play presses the reward panel's Play button
 * and lets 125 frames pass. Hit and Fly stand in for physics by sending OnTriggerEnter. Hit sends
 * it from the fairy to a course object picked by section, slice and slot; Fly sends it from each
 * flying spell to each enabled track collider in reach, once per pair through m_struck. Moved and
 * AtSpeed measure how far CurrentProgress advances over a number of frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Abyss;
using UnityEngine;
using Xunit;
using GameMode = Game.GameMode;
using Save = SavedGameState;

public class InLevelTests : TestHost
{
    const string Pause = "HUD/imgGemsBack/btnPause", Gems = "HUD/imgGemsBack/lblGems", Reward = "Pause Menu/imgRewardPanel/", LifeCost = "Pause Menu/imgLifeBack/btnAddLife/imgLifeCost/lblLifeCost";
    Game m_game;
    /// <summary>
    /// Spell and collider pairs already reported. A projectile stays within reach for several
    /// frames, and each pair must be struck only once.
    /// </summary>
    readonly HashSet<(CollisionObject, Collider)> m_struck = new();

    void Load(int level, Action prefabs = null)
    {
        // The optional action runs inside the scene builder right after the level is built, so its
        // template and prefab changes are in place before any frame is stepped.
        Engine.RegisterScene("Game", () => { m_game = GameScene.Build(level); prefabs?.Invoke(); });
        Application.LoadLevel("Game");
        Engine.Step(6);
    }

    void Play()
    {
        GameScene.Click(Reward + "btnPlay");
        Engine.Step(125);
    }

    void Play(int level)
    {
        Load(level);
        Play();
    }

    static GameObject Fairy() => GameObject.Find("GameController/CharacterPlane/CharacterRoot");

    /// <summary>
    /// IO(2, 1, 5) reads the first collider under track/path 0/section 0,2/slice 1/IO Slot 5.
    /// Inactive colliders are included, so objects that are switched off are still found.
    /// </summary>
    static Collider IO(int section, int slice, int slot) => GameObject.Find("GameController/track/path 0/section 0," + section + "/slice " + slice + "/IO Slot " + slot).GetComponentsInChildren<Collider>(true)[0];

    // The physics engine's part: the fairy swims into the object.
    void Hit(params (int, int, int)[] objects)
    {
        foreach ((int section, int slice, int slot) in objects)
        {
            Fairy().SendMessage("OnTriggerEnter", IO(section, slice, slot));
            Engine.Step();
        }
    }

    void Send(params string[] handlers)
    {
        foreach (string handler in handlers)
        {
            m_game.gameObject.SendMessage(handler);
            Engine.Step();
        }
    }

    float Moved(int frames)
    {
        float start = m_game.CurrentProgress;
        Engine.Step(frames);
        return m_game.CurrentProgress - start;
    }

    GameMode Mode => m_game.CurrentGameMode;

    static string Challenge(int i) => GameScene.Label("Pause Menu/imgChallengeBackground/imgStarsBackground/lblStar" + i + "Container/lblStar" + i).Replace("\n", " ").Trim();

    /// <summary>
    /// Fifteen frames doubled gives the distance over thirty frames, which the name treats as a
    /// second, within one either way. For example, AtSpeed(18) needs a distance of 8.5 to 9.5 in
    /// those 15 frames.
    /// </summary>
    void AtSpeed(float perSecond) => Assert.InRange(Moved(15) * 2, perSecond - 1, perSecond + 1);

    void RunToTally()
    {
        for (int i = 0; i < 900 && Mode != GameMode.Tally; i++)
            Engine.Step();
    }

    static void Projectiles()
    {
        string fairy = Common.FairyTemplateManager.getTemplate(Save.LastSelectedFairy).Name;
        for (int i = 1; i <= 3; i++)
        {
            GameObject prefab = Resources.Load<GameObject>("Spells/" + fairy + "/Spell" + i + "_Projectile");
            prefab.AddComponent<Rigidbody>();
            prefab.AddComponent<BoxCollider>().isTrigger = true;
            prefab.AddComponent<CollisionObject>();
        }
    }

    // The physics engine's part for spells: a projectile touches what it flies into.
    void Fly(int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            Engine.Step();
            // Every CollisionObject under the game except the fairy's counts as a flying spell. It
            // strikes each enabled track collider within 1.5 units, once per pair.
            foreach (CollisionObject spell in m_game.gameObject.GetComponentsInChildren<CollisionObject>().Where(c => c.gameObject != Fairy()))
                foreach (Collider io in GameObject.Find("GameController/track").GetComponentsInChildren<Collider>())
                    if (io.enabled && (io.transform.position - spell.transform.position).magnitude < 1.5f && m_struck.Add((spell, io)))
                        spell.SendMessage("OnTriggerEnter", io);
        }
    }

    [Fact]
    public void PickupsGiveGemsLivesUpToTheLimitAndSpellsForTheRun()
    {
        Play(921);
        for (int i = 0; i < 60 && GameScene.Label(Gems) == "0"; i++)
        {
            Engine.Step();
            GameScene.Touch();
        }
        Assert.Equal("1", GameScene.Label(Gems));
        Hit((1, 1, 4));
        // One pickup takes lives to 2, and the next three leave them at 2.
        Assert.Equal(2, GameScene.Lives());
        Hit((1, 2, 4), (4, 3, 4), (2, 0, 4));
        Assert.Equal(2, GameScene.Lives());
        Hit((4, 0, 4), (4, 1, 4), (4, 2, 4));
        Assert.Equal("1", GameScene.Label("HUD/btnSpell3/lblNumSpells3"));
        // The HUD shows one spell 3 for this run, while the saved count at index 2 stays 0.
        Assert.Equal(0, Save.SpellCount(2));
    }

    [Fact]
    public void SpeedPickupsTimeFreezeAndMaelstromLastTheirTime()
    {
        Play(921);
        AtSpeed(18);
        Hit((2, 3, 4));
        // The speed pickup triples the pace from 18 to 54, and 20 frames later it is back at 18.
        // The next pickup slows it to 8, and 100 frames on it is 18 again.
        AtSpeed(54);
        Engine.Step(20);
        AtSpeed(18);
        Hit((3, 0, 4));
        AtSpeed(8);
        Engine.Step(100);
        AtSpeed(18);

        Hit((3, 1, 4));
        string clock = GameScene.Label("HUD/imgClock/lblClock");
        Engine.Step(80);
        // After the next pickup, the clock label stays the same for 80 frames and changes within
        // 40 more.
        Assert.Equal(clock, GameScene.Label("HUD/imgClock/lblClock"));
        Engine.Step(40);
        Assert.NotEqual(clock, GameScene.Label("HUD/imgClock/lblClock"));

        Hit((3, 2, 4));
        Input.PressKey("d");
        Engine.Step(30);
        // While this pickup's effect holds, pressing d leaves the fairy at x -2.75; after 125
        // frames, the same key brings it to 0.
        Assert.Equal(-2.75f, Fairy().transform.localPosition.x, 1);
        Engine.Step(125);
        Input.PressKey("d");
        Engine.Step(30);
        Assert.Equal(0f, Fairy().transform.localPosition.x, 1);
    }

    [Fact]
    public void HazardsCostALifeAndSlowTheFairyButAShieldTakesTheNextHit()
    {
        Play(921);
        Hit((1, 1, 4), (1, 2, 4), (1, 3, 4), (2, 0, 4));
        // Four pickups bring lives to 3. The hazard then takes one life and drops the speed to 1
        // for about 20 frames.
        Assert.Equal(3, GameScene.Lives());
        AtSpeed(18);
        Hit((2, 1, 4));
        Assert.Equal(2, GameScene.Lives());
        AtSpeed(1);
        Engine.Step(20);
        AtSpeed(18);
        Hit((2, 2, 4), (5, 0, 4));
        Assert.Equal(0, GameScene.Lives());
        Assert.Equal(GameMode.Normal, Mode);
    }

    [Fact]
    public void RevivingAfterThePanelsDelayCostsTheLevelsPriceAndTheRunGoesOn()
    {
        Save.Tutorials = "1";
        // 60 gems against a revive price of 50 leave 10 after the revive.
        Save.AddCurrency(60, false);
        Play(111);
        Hit((2, 1, 0), (2, 3, 8));
        float stopped = m_game.CurrentProgress;
        Engine.Step(20);
        Assert.False(GameScene.UI("pnlRevive").activeSelf);
        Engine.Step(10);
        Assert.True(GameScene.UI("pnlRevive").activeSelf);
        Assert.Equal("50", GameScene.Label("pnlRevive/imgBackground/lblReviveCost"));
        Send("btnRevivePressed");
        Assert.True(GameScene.UI("pnlRevive/ConfirmationPopup").activeSelf);
        Send("btnReviveConfirmPressed");
        Assert.Equal(10, Save.Balance);
        Engine.Step(50);
        Assert.Equal(GameMode.Normal, Mode);
        Assert.Equal(1, GameScene.Lives());
        Engine.Step(40);
        Assert.True(m_game.CurrentProgress > stopped + 5f);
    }

    [Fact]
    public void TooFewGemsCannotReviveAndDecliningCountsTheFailureOnce()
    {
        Save.Tutorials = "1";
        // 10 gems are less than the 50 price, so no confirmation shows, the balance stays 10 and
        // the mode stays Reviving until the offer is declined.
        Save.AddCurrency(10, false);
        Save.SelectedLevelNumber = 1;
        Play(111);
        Hit((2, 1, 0), (2, 3, 8));
        Engine.Step(30);
        Send("btnRevivePressed");
        Assert.False(GameScene.UI("pnlRevive/ConfirmationPopup").activeSelf);
        Send("btnReviveConfirmPressed");
        Engine.Step(60);
        Assert.Equal(GameMode.Reviving, Mode);
        Assert.Equal(10, Save.Balance);

        Send("btnNoRevivePressed");
        Save.SelectedLevelNumber = 0;
        Assert.Equal("Level 1 failed", GameScene.Label("Pause Menu/imgChallengeBackground/lblLevelName"));
        // Declining is counted once: one analytics event and a fail count of 1 for level 1.
        Assert.Single(GoogleAnalytics.instance.Logged, e => e == "Event Level / Failed / 111 / 1");
        Assert.Equal(1, Save.HighestFailedLevelNum);
        Assert.Equal(1, Save.HighestLevelFailCount);
    }

    [Fact]
    public void PausingStopsTheRunUntilItContinues()
    {
        Play(921);
        GameScene.Click(Pause);
        Assert.Equal(GameMode.Paused, Mode);
        Assert.Equal(0f, Moved(30));
        Send("btnContinuePressed");
        AtSpeed(18);
        m_game.gameObject.SendMessage("OnApplicationPause", true);
        m_game.gameObject.SendMessage("OnApplicationPause", false);
        // Leaving the app and returning leaves the run Paused rather than continuing.
        Assert.Equal(GameMode.Paused, Mode);
        Assert.Equal(0f, Moved(30));
    }

    [Fact]
    public void MenusSellSpellsAndLivesUpToFourOnlyForEnoughGems()
    {
        Save.Tutorials = "1";
        // Two life presses bring lives to 3 and hide the add-life button. Spells 1 and 2 spend the
        // rest of the 110 gems, so the last life press changes nothing.
        Save.AddCurrency(110, false);
        Load(111);
        Send("btnAddLife1Pressed", "btnAddLife1Pressed");
        Assert.Equal(3, GameScene.Lives());
        Assert.False(GameScene.UI("Pause Menu/imgLifeBack/btnAddLife").activeSelf);
        Send("btnAddSpell1Pressed");
        Assert.Equal("1", GameScene.Label("Pause Menu/imgSpell1/lblNumSpells1"));
        Send("btnAddSpell2Pressed", "btnAddLife1Pressed");
        Assert.Equal(0, Save.Balance);
        Assert.Equal(0, Save.SpellCount(1));
        Assert.Equal(3, GameScene.Lives());

        Play();
        GameScene.Click(Pause);
        Save.AddCurrency(10, false);
        Send("btnAddSpell3Pressed");
        Assert.Equal("1", GameScene.Label("Pause Menu/imgSpell3/lblNumSpells3"));
    }

    [Fact]
    public void ACreatureMovingFromTheStartIsTargetedInItsNewLaneAfterARestart()
    {
        Save.BuySpell(1, 0);
        Load(924);
        GameObject highlight = GameObject.Find("GameController/highlightSpell2");
        // Two runs, the second after a restart from the pause menu; in each, the spell 2 highlight
        // must be on 35 frames in.
        for (int run = 0; run < 2; run++)
        {
            Play();
            Engine.Step(35);
            Assert.True(highlight.activeSelf);
            GameScene.Click(Pause);
            GameScene.Click(Reward + "btnRestart");
        }
    }

    [Fact]
    public void ACreatureWithoutAnAnimatorStepsAlongItsPathAndWaits()
    {
        IOTemplate jellyfish = Common.IOTemplatesManager.getTemplate(3);
        // Before the level builds, template 3's master is swapped for a bare object with only a
        // BoxCollider, so the creature has no Animator; the master is cleared again after the run.
        Load(924, () => jellyfish.GameObjectMaster = new GameObject("Jellyfish").AddComponent<BoxCollider>().gameObject);
        Play();
        Engine.Step(35);
        jellyfish.GameObjectMaster = null;
        Assert.Empty(Engine.Errors);
        Assert.Equal(0f, IO(2, 1, 5).transform.parent.localPosition.x, 1);
    }

    [Fact]
    public void SpellsKillTheCreatureAheadEvenAfterItChangesLaneAndCountForTheirChallenges()
    {
        foreach (int spell in new[] { 0, 0, 1, 1 })
            Save.BuySpell(spell, 0);
        Localization.language = "fr";
        Load(922, Projectiles);
        GameScene.Wire("HUD/btnSpell1", "spell1Pressed");
        Play();
        GameObject highlight = GameObject.Find("GameController/highlightSpell2");
        Assert.False(highlight.activeSelf);
        Engine.Step(35);
        Assert.True(highlight.activeSelf);
        Input.PressKey("2");
        // Up to 60 frames of simulated flight, until the creature's collider is disabled.
        for (int i = 0; i < 60 && IO(2, 1, 5).enabled; i++)
            Fly(1);
        Engine.Step();
        Assert.False(IO(2, 1, 5).enabled);
        Assert.False(highlight.activeSelf);
        Assert.Equal("1", GameScene.Label("HUD/btnSpell2/lblNumSpells2"));

        Input.PressKey("w");
        Fly(10);
        GameScene.Click("HUD/btnSpell1");
        Fly(15);
        GameScene.Click("HUD/btnSpell1");
        Fly(90);
        Assert.False(IO(3, 1, 1).enabled);
        RunToTally();
        // All three stars are earned, and the first challenge reads in French.
        Assert.Equal(new bool[] { true, true, true }, Save.GetStarsForLevel("922"));
        Assert.Equal("Méduses 1/1", Challenge(1));
    }

    [Fact]
    public void ASpellCastFromAfarShowsItsImpactWhenItHits()
    {
        Save.BuySpell(1, 0);
        Load(922, Projectiles);
        Play();
        Input.PressKey("2");
        for (int i = 0; i < 90 && IO(2, 1, 5).enabled; i++)
            Fly(1);
        Engine.Step();
        Assert.False(IO(2, 1, 5).enabled);
        Assert.NotNull(GameObject.Find("Spell2_Impact(Clone)"));
    }

    [Fact]
    public void RestartPutsTheCourseBackAndShowsTheChallengeScreen()
    {
        Save.BuySpell(0, 0);
        Save.BuySpell(0, 0);
        Load(922, Projectiles);
        // Each of two runs starts with the course reset: progress under 110 and the gem at section
        // 1 back on. Each run collects one gem and fires one spell 0 without disabling the object
        // in section 3, and a restart returns to the challenge screen.
        for (int run = 0; run < 2; run++)
        {
            Play();
            Assert.True(m_game.CurrentProgress < 110f);
            Assert.True(IO(1, 0, 4).gameObject.activeSelf);
            Hit((1, 0, 4));
            Input.PressKey("w");
            Fly(10);
            Input.PressKey("1");
            Fly(90);
            Assert.True(IO(3, 1, 1).enabled);
            Assert.Equal("1", GameScene.Label(Gems));
            GameScene.Click(Pause);
            GameScene.Click(Reward + "btnRestart");
            Assert.Equal(GameMode.ChallengeScreen, Mode);
            Assert.Equal("Destroy 1 jellyfish", Challenge(1));
        }
        Play();
        RunToTally();
        Assert.Equal("+ 0", GameScene.Label(Reward + "imgGemNew/lblGemsNew"));
    }

    [Fact]
    public void ATutorialRunsOnItsConditionsAppliesItsActionsAndIsSavedAsDone()
    {
        Load(923);
        // Before the tutorial is done, a life costs 0 here; once it is saved as done, reloading
        // the level shows 50.
        Assert.Equal("0", GameScene.Label(LifeCost));
        Send("btnAddLife1Pressed");
        Assert.Equal(2, GameScene.Lives());
        GameScene.Click(Reward + "btnPlay");
        Engine.Step();
        Assert.False(GameScene.UI("HUD/btnSpell1").activeSelf);

        GameObject popup = GameScene.UI("TutorialManager/TutorialPopup");
        for (int i = 0; i < 300 && !popup.activeSelf; i++)
            Engine.Step();
        Assert.True(popup.activeSelf);
        // While the popup is up, time runs at half speed and the run does not advance. Pressing a
        // does not move the fairy, while pressing d closes the popup and restores full speed.
        Assert.Equal(0.5f, Time.timeScale);
        Assert.Equal(0f, Moved(10));
        Input.PressKey("a");
        Engine.Step(20);
        Assert.Equal(0f, Fairy().transform.localPosition.x, 1);
        Input.PressKey("d");
        Engine.Step(2);
        Assert.False(popup.activeSelf);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(Moved(10) > 5f);

        Hit((1, 0, 0), (1, 1, 2), (1, 2, 8));
        Engine.Step(30);
        Assert.Equal("Free", GameScene.Label("pnlRevive/imgBackground/lblReviveCost"));
        Send("btnRevivePressed");
        Engine.Step(60);
        Assert.Equal(GameMode.Normal, Mode);
        RunToTally();
        Assert.Equal("921", Save.Tutorials);

        Load(923);
        Assert.Equal("50", GameScene.Label(LifeCost));
    }

    [Fact]
    public void ATapOnlyTutorialStepHearsOneTapForEachTouch()
    {
        Play(923);
        TutorialManager tutorials = GameScene.UI("TutorialManager").GetComponent<TutorialManager>();
        // Stopped, the manager keeps the game's reports in its queue.
        tutorials.enabled = false;
        // With the manager disabled, a touch held for one frame and then released must leave
        // exactly one Tap entry in its queue.
        tutorials.m_controlLocked = -4;
        Input.SetTouches(new Touch());
        Engine.Step();
        Input.SetTouches();
        Engine.Step(5);
        Assert.Single(tutorials.m_eventQueue, e => e == "ButtonPressed=Tap");
    }

    [Fact]
    public void EelsPassAtTheirIntervalsAndDotTrailsLayTheirDots()
    {
        Load(921, () =>
        {
            Common.IOTemplatesManager.getTemplate(18).GameObjectMaster.AddComponent<EelController>();
            Transform start = Common.SectionTemplatesManager.getTemplate(3).GameObjectMaster.transform;
            GameObject trail = new GameObject("Trail"), end = new GameObject("TrailEnd");
            trail.transform.parent = end.transform.parent = start;
            // The trail end sits 20 units ahead of the trail. The three dots spread evenly between
            // them, 20 split into four steps of 5, so they land at z 5, 10 and 15 in section 0,0.
            end.transform.localPosition = new Vector3(0f, 0f, 20f);
            DotTrail dots = trail.AddComponent<DotTrail>();
            dots.DotPrefab = Resources.Load<GameObject>("Dot");
            dots.Target = end.transform;
            dots.NumDots = 3;
        });
        GameObject section = GameObject.Find("GameController/track/path 0/section 0,0");
        Assert.Equal(new float[] { 5f, 10f, 15f }, section.GetComponentsInChildren<Transform>().Where(t => t.name == "Dot(Clone)").Select(t => t.position.z));

        Animator eel = IO(2, 2, 4).GetComponentInChildren<Animator>();
        // True while layer 0 of the eel's animator is in any of the six pass states: LOW, MID or
        // TOP followed by a direction.
        Func<bool> passing = () => new[] { "LOW", "MID", "TOP" }.Any(h => new[] { " Left to Right", " Right to Left" }.Any(d => eel.GetCurrentAnimatorStateInfo(0).IsName(h + d)));
        for (int i = 0; i < 95 && !passing(); i++)
            Engine.Step();
        Assert.True(passing());
        eel.Play("Swim");
        Engine.Step(115);
        // Forced back to Swim, the eel does not pass again for 115 frames, and starts passing
        // within 70 more.
        Assert.False(passing());
        Engine.Step(70);
        Assert.True(passing());
    }

    [Fact]
    public void AchievementsWonInARunAreGivenThroughSocialSyncManager()
    {
        // Created before the run, so the achievements won in it have a SocialSyncManager to go
        // through.
        new GameObject("SocialSyncManager").AddComponent<SocialSyncManager>();
        Play(921);
        Hit((3, 3, 4), (4, 0, 4));
        Input.PressKey("1");
        Engine.Step();
        Hit((5, 0, 4), (5, 1, 4));
        Engine.Step(30);
        Send("btnRevivePressed", "btnReviveConfirmPressed");
        Engine.Step(60);
        Hit((5, 2, 4), (2, 0, 4));
        Engine.Step(30);
        Send("btnNoRevivePressed");

        Assert.Equal("Bollabies 1/1", Challenge(1));
        Assert.Equal(100f, Save.GetAchievement(Achievement.Joke_Revive1));
        Assert.Equal(0.2f, Save.GetAchievement(Achievement.Bollabie_1), 3);
        Assert.Equal(0.1f, Save.GetAchievement(Achievement.Spells_1), 3);
        foreach (Achievement killedBy in new[] { Achievement.Joke_Fish, Achievement.Joke_Jelly, Achievement.Joke_Mutant })
            Assert.Equal(4f, Save.GetAchievement(killedBy), 3);
    }
}
