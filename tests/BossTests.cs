/*
 * Tests the boss battle by driving the game through stepped frames of the stubbed engine, with the
 * test itself standing in for physics. Load fixes the random seed, saves the token count and level
 * 201, registers the Game and LevelMap scenes, loads Game, and gives the boss, its spell and the
 * projectile of spell template 1 the colliders and bodies the helpers look for. Run steps frames
 * until a condition holds. On each frame it sends OnTriggerEnter to the fairy for each nearby
 * course object or boss spell, once per collider through m_touched. ToCounterAttack must come
 * before Tap and HitBoss, and a retry needs m_touched cleared before the course is run again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Abyss;
using Xunit;

public class BossTests : TestHost
{
    Game m_game;
    /// <summary>
    /// Colliders already reported to the fairy. A collider stays within reach for several frames,
    /// and without this set it would be sent OnTriggerEnter on each of them.
    /// </summary>
    readonly HashSet<Collider> m_touched = new HashSet<Collider>();

    void Load(int tokens)
    {
        // A fixed seed makes UnityEngine.Random give the same sequence on every run, so the frame
        // counts the tests wait for repeat.
        UnityEngine.Random.seed = 1;
        SavedGameState.BossTokens = tokens;
        SavedGameState.LastSelectedLevel = "201";
        Engine.RegisterScene("Game", () => m_game = GameScene.Build(-1));
        Engine.RegisterScene("LevelMap", () => { });
        Application.LoadLevel("Game");
        Engine.Step(6);
        // Components added to these loaded prefabs carry over to each later instance, which is how
        // the boss and the spells get the colliders that Run and HitBoss find.
        Resources.Load<GameObject>("Models/Bosses/Prefabs/Tritannus").AddComponent<BoxCollider>();
        Resources.Load<GameObject>("Spells/Tritannus/Tritannus_Spell_Projectile").AddComponent<BoxCollider>();
        GameObject missile = m_game.SpellTemplatesMan.getTemplate(1).ProjectileComponents[0].PrefabTemplate;
        missile.AddComponent<Rigidbody>();
        missile.AddComponent<BoxCollider>();
        missile.AddComponent<CollisionObject>();
    }

    static GameObject Under(string root, string name)
    {
        // GetComponentsInChildren includes the root itself and searches its whole subtree, so a
        // matching name anywhere below root counts; the first match in that order wins, and no
        // match gives null.
        Transform t = GameObject.Find(root).GetComponentsInChildren<Transform>().FirstOrDefault(c => c.name == name);
        return t == null ? null : t.gameObject;
    }

    /// <summary>
    /// Searched anew on each read, so it is null until the boss root exists and null again once it
    /// is gone after a retry.
    /// </summary>
    static GameObject Boss { get { return Under("GameController", "Boss Root"); } }
    static UIProgressBar Health { get { return GameScene.UI("HUD/bossHealth").GetComponent<UIProgressBar>(); } }
    /// <summary>
    /// Counts every Boss Spell trigger the character animator has recorded so far, so the count
    /// only grows and each tap is judged by whether it went up.
    /// </summary>
    int Casts { get { return m_game.CharAnimator.Triggers.Count(t => t == "Boss Spell"); } }

    // Runs frames; the fairy touches the course and, unless it dodges, the boss spells that reach it.
    void Run(Func<bool> until, bool dodge = true)
    {
        GameObject fairy = GameObject.Find("GameController/CharacterPlane/CharacterRoot");
        // Runs at most 2700 frames (30 times 90). The condition is checked before each frame, so
        // when it already holds no frame runs; when it never holds, the loop ends and the next
        // assert fails.
        for (int i = 0; i < 30 * 90 && !until(); i++)
        {
            Engine.Step();
            // Stops once m_game no longer tests true, so no colliders are looked up in a scene
            // whose Game is gone.
            if (!m_game)
            {
                break;
            }
            foreach (Collider c in GameObject.Find("GameController").GetComponentsInChildren<Collider>())
            {
                bool spell = c.transform.parent.name == "BossSpell";
                // The parent's name tells the two kinds apart: a BossSpell collider is sent only
                // when dodge is false, and one under an IO Slot parent is always sent. Within 1.5
                // units counts as touching, so a spell 1.2 units away is sent once, on the first
                // frame it is that close. m_touched.Add comes last, so only colliders actually
                // sent are recorded.
                if ((spell ? !dodge : c.transform.parent.name.StartsWith("IO Slot")) && (c.transform.position - fairy.transform.position).magnitude < 1.5f && m_touched.Add(c))
                {
                    fairy.SendMessage("OnTriggerEnter", c);
                }
            }
        }
    }

    void ToCounterAttack()
    {
        Run(() => Boss != null);
        // Waits until the animator's Backstroke parameter exists and is true; TryGetValue keeps a
        // parameter that has not been set yet from throwing.
        Run(() => m_game.CharAnimator.Parameters.TryGetValue("Backstroke", out object b) && (bool)b);
        Engine.Step(50);
    }

    void Tap()
    {
        // Presses on one frame and releases on the next, so the game sees both a button-down frame
        // and a button-up frame at that screen point.
        Input.mousePosition = new Vector3(200, 300, 0);
        Input.SetMouseButton(0, true);
        Engine.Step();
        Input.SetMouseButton(0, false);
        Engine.Step();
    }

    // The physics engine's part: the fairy's spell in flight meets the boss.
    void HitBoss()
    {
        // Waits for the spell clone to appear under CharacterPlane, then hands it the boss's
        // collider; Boss must exist by then, which ToCounterAttack ensures.
        Run(() => Under("GameController/CharacterPlane", "Spell1_Projectile(Clone)") != null);
        Under("GameController/CharacterPlane", "Spell1_Projectile(Clone)").SendMessage("OnTriggerEnter", Boss.GetComponentInChildren<Collider>());
    }

    BossBattleManager Manager()
    {
        // Builds the boss battle manager by hand with its two labels and button, and registers the
        // Game scene so the button's level start has a scene to load. The tests read the labels
        // only after the frame stepped here.
        BossBattleManager manager = new GameObject("BossBattle").AddComponent<BossBattleManager>();
        manager.m_TokensLabel = new GameObject("lblTokens");
        manager.m_TokensLabel.AddComponent<UILabel>();
        manager.m_LevelLabel = new GameObject("lblLevel");
        manager.m_LevelLabel.AddComponent<UILabel>();
        manager.m_BossBattleButton = new GameObject("btnBossBattle");
        manager.m_BossBattleButton.AddComponent<UIButton>().onClick.Add(new EventDelegate(manager, "startBossLevel"));
        Engine.RegisterScene("Game", () => m_game = GameScene.Build(-1));
        Engine.Step();
        return manager;
    }

    [Fact]
    public void TheBossButtonShowsTokensAndLevelAndStartsLevel201ForAToken()
    {
        SavedGameState.BossTokens = 3;
        SavedGameState.BossLevel = 1;
        BossBattleManager manager = Manager();
        Assert.Equal("3", manager.m_TokensLabel.GetComponent<UILabel>().text);
        // The level label shows one more than the saved level: BossLevel 1 shows 2.
        Assert.Equal("2", manager.m_LevelLabel.GetComponent<UILabel>().text);

        manager.m_BossBattleButton.SendMessage("OnClick");
        Engine.Step(6);
        Assert.Equal(201, m_game.m_levelNo);
        Assert.Equal(Game.GameMode.Normal, m_game.CurrentGameMode);
        // Starting the level spends one token, taking the count from 3 to 2.
        Assert.Equal(2, SavedGameState.BossTokens);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void WithoutTokensTheBossButtonIsDisabled()
    {
        SavedGameState.BossTokens = 0;
        BossBattleManager manager = Manager();
        manager.m_BossBattleButton.SendMessage("OnClick");
        Engine.Step();
        Assert.False(manager.m_BossBattleButton.GetComponent<UIButton>().isEnabled);
        Assert.Null(m_game);
    }

    [Fact]
    public void TouchingTheBossOpensTheBattleWhoseSpellsCostLives()
    {
        Load(3);
        UISprite whiteout = GameScene.UI("HUD/imgWhiteout").GetComponent<UISprite>();
        // Turned off first, so the check after the boss appears proves the battle turned it back
        // on.
        whiteout.enabled = false;
        Run(() => Boss != null);
        Engine.Step();
        Assert.True(whiteout.enabled);
        Run(() => !whiteout.enabled);
        Assert.Equal(1, m_game.m_playerCoursePosition.CurrentPathID);
        Assert.True(Health.gameObject.activeSelf);
        Assert.Equal(1f, Health.value);

        Run(() => Under("GameController/CharacterPlane", "BossSpell") != null);
        // Lives stand at 1 once a boss spell is in flight. With dodging off, the spells that reach
        // the fairy take lives to 0 while the mode stays Normal.
        Assert.Equal(1, GameScene.Lives());
        Run(() => GameScene.Lives() == 0, false);
        Assert.Equal(0, GameScene.Lives());
        Assert.Equal(Game.GameMode.Normal, m_game.CurrentGameMode);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void InTheCounterAttackATapCastsARechargingSpellThatCostsTheBossAHitPoint()
    {
        Load(3);
        Run(() => Boss != null);
        Engine.Step(60);
        Tap();
        Assert.Equal(0, Casts);

        ToCounterAttack();
        Tap();
        Assert.Equal(1, Casts);
        Tap();
        // A second tap straight after the first casts nothing more; a tap casts again only after
        // the hit and 20 more frames.
        Assert.Equal(1, Casts);
        HitBoss();
        // One hit out of three takes health from 1 to 2/3, compared to three decimals.
        Assert.Equal(2f / 3f, Health.value, 3);
        Engine.Step(20);
        Tap();
        Assert.Equal(2, Casts);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ASpellWhoseTemplateNamesNoBoneStillFlies()
    {
        Load(3);
        // Gives spell template 1 an empty bone name, so the cast must still produce a projectile
        // that HitBoss can find.
        m_game.SpellTemplatesMan.getTemplate(1).Bone1 = "";
        ToCounterAttack();
        Tap();
        HitBoss();
        Assert.Equal(2f / 3f, Health.value, 3);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void ABlockingBossTakesNoDamage()
    {
        SavedGameState.BossLevel = 9;
        Load(3);
        ToCounterAttack();
        Animator boss = Boss.GetComponentInChildren<Animator>();
        Run(() => boss.Triggers.LastOrDefault() == "Block");
        m_game.btnBossTargetPressed();
        HitBoss();
        Assert.Equal(1f, Health.value);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void DefeatingTheBossPaysItsGemsRaisesTheBossLevelAndReturnsToTheMap()
    {
        Load(3);
        new GameObject("SocialSyncManager").AddComponent<SocialSyncManager>();
        ToCounterAttack();
        // At most ten rounds of target, hit and 25 frames. At a third per hit, as in the
        // counter-attack test, health reaches 0 after three rounds.
        for (int i = 0; i < 10 && Health.value > 0; i++)
        {
            m_game.btnBossTargetPressed();
            HitBoss();
            Engine.Step(25);
        }
        Assert.Equal(0f, Health.value);
        Assert.Contains(GameScene.UI("HUD").GetComponentsInChildren<UILabel>(), l => l.text == "100");
        Assert.Equal("100", GameScene.Label("HUD/imgGemsBack/lblGems"));
        Engine.Step(30);
        // Thirty frames after the last hit the celebration has not started; it appears only once
        // the run has gone back to the map.
        Assert.DoesNotContain("Boss Celebrate", m_game.CharAnimator.Triggers);
        Run(() => Application.loadedLevelName == "LevelMap");

        Assert.Contains("Boss Celebrate", m_game.CharAnimator.Triggers);
        Assert.Equal(1, SavedGameState.BossLevel);
        Assert.Equal(100, SavedGameState.Balance);
        Assert.Equal(100f, SavedGameState.GetAchievement(Achievement.Boss_1));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void OutOfLivesTheRetryPopupOffersAnotherTryForAToken()
    {
        Load(2);
        const string ok = "RetryBossBattlePopup/pnlEnterBossBattlePopup/imgBackground/btnBossOK";
        GameScene.Wire(ok, "btnRestartPressed");
        GameObject popup = GameScene.UI("RetryBossBattlePopup");
        Run(() => Boss != null);
        Run(() => popup.activeSelf, false);
        Assert.Equal(Game.GameMode.Reviving, m_game.CurrentGameMode);
        Assert.True(GameScene.UI(ok).GetComponent<UIButton>().isEnabled);

        GameScene.Click(ok);
        Engine.Step();
        Assert.Equal(0, SavedGameState.BossTokens);
        Assert.Equal(Game.GameMode.Normal, m_game.CurrentGameMode);
        Assert.Equal(1, GameScene.Lives());
        Assert.Null(Boss);
        // Course colliders touched in the first attempt must count again after the restart;
        // without clearing, Run would never send them to the fairy a second time.
        m_touched.Clear();
        Run(() => Boss != null);
        Run(() => popup.activeSelf, false);

        // With no tokens left, the OK button is disabled and a click leaves the game Reviving.
        Assert.False(GameScene.UI(ok).GetComponent<UIButton>().isEnabled);
        GameScene.Click(ok);
        Assert.Equal(Game.GameMode.Reviving, m_game.CurrentGameMode);
        Assert.Empty(Engine.Errors);
    }

    // The map's shop, its boss token offer, the boss counter and the unlock offer, as the scene holds them.
    void Map(out BossCounterPanel counter, out GameObject unlock, out GameObject tokens)
    {
        // Each panel is built inactive, given its component and fields, and only then activated,
        // so whatever the component does on activation already sees its fields set.
        GameObject shop = new GameObject("ShopPanel");
        shop.SetActive(false);
        ShopPanel panel = shop.AddComponent<ShopPanel>();
        panel.ShopUI = new GameObject("ShopUI");
        tokens = new GameObject("TokenOffer");
        panel.m_bossTokenPurchase = tokens.AddComponent<CheckBossTokenPurchase>();
        shop.SetActive(true);
        unlock = new GameObject("UnlockOffer");
        unlock.AddComponent<CheckBossPurchase>();
        GameObject go = new GameObject("BossCounter");
        go.SetActive(false);
        counter = go.AddComponent<BossCounterPanel>();
        counter.m_lblCounterNum = new GameObject("lblCounter").AddComponent<UILabel>();
        counter.m_shopButton = new GameObject("btnShop").AddComponent<UIButton>();
        counter.m_shopButton.onClick.Add(new EventDelegate(counter, "OpenShop"));
        go.SetActive(true);
    }

    [Fact]
    public void TheMapsBossCounterShowsTokensAndOffersTheShopAtZero()
    {
        SavedGameState.BossLevelUnlocked = 1;
        SavedGameState.BossTokens = 7;
        BossCounterPanel counter = null;
        Engine.RegisterScene("LevelMap", () => Map(out counter, out _, out _));
        Application.LoadLevel("LevelMap");
        Engine.Step();
        Assert.True(counter.gameObject.activeSelf);
        Assert.Equal("7/50", counter.m_lblCounterNum.text);
        Assert.False(counter.m_shopButton.gameObject.activeSelf);

        SavedGameState.BossTokens = 0;
        // No frame is stepped after the count changes, so the label follows the saved value at
        // once. At 0 the shop button shows, and clicking it opens the shop and hides the button.
        Assert.Equal("0/50", counter.m_lblCounterNum.text);
        Assert.True(counter.m_shopButton.gameObject.activeSelf);
        counter.m_shopButton.SendMessage("OnClick");
        Assert.True(ShopPanel.GetShopActive());
        Assert.False(counter.m_shopButton.gameObject.activeSelf);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void TheBossOffersShowOnlyWhenTheirConditionsHold()
    {
        Engine.RegisterScene("Game", () => { });
        Application.LoadLevel("Game");
        Map(out BossCounterPanel counter, out GameObject unlock, out GameObject tokens);
        Engine.Step();
        Assert.False(counter.gameObject.activeSelf);
        Assert.True(unlock.activeSelf);
        Assert.False(tokens.activeSelf);

        SavedGameState.BossLevelUnlocked = 1;
        SavedGameState.BossTokens = 1;
        unlock.SetActive(false);
        // Switching the unlock offer off and on makes it check the new saved values, and it now
        // hides itself.
        unlock.SetActive(true);
        // Reopening the shop makes the token offer check again: it is hidden with one token and
        // shown with none.
        ShopPanel.SetShopActive(true);
        Assert.False(unlock.activeSelf);
        Assert.False(tokens.activeSelf);

        SavedGameState.BossTokens = 0;
        ShopPanel.SetShopActive(true);
        Assert.True(tokens.activeSelf);
        Assert.Empty(Engine.Errors);
    }
}
