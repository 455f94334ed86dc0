/*
 * Runs one level of a lane-based runner inside a Unity scene. Update first steps through loading
 * phases, one per frame, then hands every frame to updateGame. updateGame branches on a mode state
 * machine of challenge screen, normal play, paused, tally and reviving, and ChangeMode
 * reconfigures the UI whenever that mode changes. During play, each frame advances the player
 * along the course, turns swipes or keys into a 3×3 grid slot, eases the character toward that
 * slot and keeps nearby track sections active. FoundCollision routes hits into pickups, damage,
 * spells and the boss battle. The per-run counters set there are read later by checkChallenge for
 * stars, and by sendAnalytics and postGameUpdate for analytics, achievements and currency.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Abyss;
using Boomlagoon.JSON;

/// <summary>
/// Most UI and scene objects are found by hierarchy path strings in Init and ChangeMode. Renaming
/// or moving an object under GameController/UI Root makes the matching GameObject.Find return null,
/// and the GetComponent call that follows then throws.
/// </summary>
public class Game : MonoBehaviour
{
    /// <summary>
    /// The mode is changed through ChangeMode, which sets the UI up, and updateGame reads it every
    /// frame. The m_gameMode field starts at the enum default 0, which is ChallengeScreen, because
    /// NA is -1.
    /// </summary>
    public enum GameMode
    {
        NA = -1,
        ChallengeScreen,
        Normal,
        Paused,
        Tally,
        Reviving
    }

    /// <summary>
    /// Update advances m_loadingPhase with ++ once per frame, so the declared order is the run
    /// order. Inserting a value here changes the sequence. Complete is the last phase and calls
    /// updateGame every frame from then on.
    /// </summary>
    public enum LoadingPhase
    {
        Preload=0,
        PlayingMovie,
        Init,
        Loading,
        PostLoading,
        Complete
    }

    /// <summary>
    /// Seconds a SpeedUp pickup lasts. While m_speedUpTimer is above zero, updatePlayerPosition
    /// runs at m_speedUpAmount instead of the default speed.
    /// </summary>
    private const float SPEED_UP_TIME = 1.0f;
    /// <summary>
    /// Seconds a SlowDown pickup lasts. It shares m_speedUpTimer and m_speedUpAmount with SpeedUp,
    /// so a later pickup of either kind replaces an earlier one.
    /// </summary>
    private const float SLOW_DOWN_TIME = 3.6f;
    /// <summary>
    /// After an unshielded hit outside a boss battle, the player moves at COLLISION_SPEED for this
    /// many seconds. That speed takes priority over any speed boost.
    /// </summary>
    private const float COLLISION_RECOVERY_TIME = 1.0f;
    private const float TIME_FREEZE_MULTIPLIER = 1.0f;
    private const float COLLISION_SPEED = 1.0f;
    /// <summary>
    /// Starting value of m_reviveTimer on entering Reviving. The revive or retry panel appears once
    /// the timer falls to PAUSING_TIME, which is 0.8 seconds after death.
    /// </summary>
    private const float DYING_TIME = 1.0f;
    private const float PAUSING_TIME = 0.2f;
    /// <summary>
    /// btnReviveConfirmPressed sets m_reviveTimer to minus this value. The timer then counts up to
    /// zero before the game returns to Normal mode.
    /// </summary>
    private const float REVIVE_TIME = 1.64f;
    /// <summary>
    /// Lives granted at the challenge screen, on a revive and on a boss restart. The current life
    /// has no icon, so 2 lives show one life icon.
    /// </summary>
    private const int START_LIVES = 2;
    /// <summary>
    /// Upper bound for Heal pickups and for extra lives. The three life icons cover lives 2 to 4
    /// above the current one.
    /// </summary>
    private const int MAX_LIVES = 4;
    /// <summary>
    /// Size of every per-spell array. Indices 0, 1 and 2 stand for the mutant, jellyfish and
    /// piranha spells, and setupSpell receives them as spell numbers 1 to 3.
    /// </summary>
    private const int NUM_SPELL_ICONS = 3;

    /// <summary>
    /// Indexed by a pickup template's Strength minus one, so Strength must be 1 to 4 or the lookup
    /// throws. All four entries are equal, so for example Strength 3 gives a speed of 54.
    /// </summary>
    private float[] SPEED_UP_BOOSTS = new float[] { 54.0f,54.0f,54.0f,54.0f};
    private float[] SLOW_DOWN_BOOSTS = new float[] { 8.0f,8.0f,8.0f,8.0f};

    /// <summary>
    /// Target grid column and row, each kept in the range 0 to 2 by updateXSlot and updateYSlot.
    /// Row 0 is the highest and column 0 the leftmost. startLevel puts both back to the centre, 1.
    /// </summary>
    private int m_desiredCharXSlot = 1;
    private int m_desiredCharYSlot = 1;

    /// <summary>
    /// Packs the slot as column plus three times row, the same index updateLevel passes to
    /// findTarget. For example, column 2 and row 1 give 5. The setter unpacks 5 as 5 % 3 = 2 and 5
    /// / 3 = 1 without clamping, so callers must pass 0 to 8.
    /// </summary>
    public int DesiredCharSlot
    {
        get { return m_desiredCharXSlot + m_desiredCharYSlot * 3; }
        set
        {
            m_desiredCharXSlot = value % 3;
            m_desiredCharYSlot = value / 3;
        }
    }
    /// <summary>
    /// resetStartPoint and switchToBossBattleScreens each replace this with a new object. The
    /// backup keeps the main-course position for the length of the boss screens, and
    /// switchFromBossToMain restores it.
    /// </summary>
    public CoursePosition m_playerCoursePosition;
    public CoursePosition m_backupCoursePosition;

    /// <summary>
    /// m_levelNo picks the level file, levels/level{n}. m_currentLevelIndex is the 1-based position
    /// of that number in level_map, or 0 when it is missing. getLevelLabel sets both the index and
    /// m_levelLabel.
    /// </summary>
    public int m_levelNo;
    public int m_currentLevelIndex;
    public string m_levelLabel;
    public Level m_level;

    private GameObject m_objCharacterPlane;
    public GameObject ObjCharacterPlane
    {
        get { return m_objCharacterPlane; }
        set { m_objCharacterPlane = value; }
    }
    private GameObject m_objCharacterRoot;
 
    private SpellTemplatesManager m_SpellTemplatesMan;
    public SpellTemplatesManager SpellTemplatesMan
    {
        get { return m_SpellTemplatesMan; }
        set { m_SpellTemplatesMan = value; }
    }

    private GameObject m_objCharacter;

    private Animator m_charAnimator;
    public Animator CharAnimator
    {
        get { return m_charAnimator; }
        set { m_charAnimator = value; }
    }


    /// <summary>
    /// m_PlayerSFX is the AudioSource on CharacterRoot, used for the revive sound. m_PlayerSpeech
    /// is added to the fairy instance in Init and plays the injured, death, shield and celebration
    /// lines.
    /// </summary>
    internal AudioSource m_PlayerSFX;
    internal AudioSource m_PlayerSpeech;

    private UILabel m_lblGems;
    private GameObject m_objImgGemsBack;

    /// <summary>
    /// m_gameTime only advances during active play with no freeze, countdown, celebration, tutorial
    /// stop or boss battle. It drives the clock and FinishInTime. m_nonPausingGameTime advances on
    /// every frame of updateGame in every mode and is passed to section updates and pickup
    /// consumption.
    /// </summary>
    private float m_gameTime;
    private float m_nonPausingGameTime = 0.0f;
    /// <summary>
    /// A positive value counts down the dying phase, a negative value counts up through the revive
    /// animation, and zero means idle. updateGame's Reviving case handles both directions.
    /// </summary>
    private float m_reviveTimer;

    //analytics: per level
    private int m_JellyFishKilled=0;
    /// <summary>
    /// Besides analytics, these counters are read by checkChallenge and getChallengeTotal when the
    /// Tally screen scores the run. startLevel zeroes them all.
    /// </summary>
    private int m_MutantsKilled=0;
    private int m_PiranhasKilled=0;
    private int m_BollabiesCollected=0;
    /// <summary>
    /// Set by every call to playerHit, including hits in a boss battle, and read by the
    /// TakeNoDamage challenge. Hits absorbed by the shield do not set it.
    /// </summary>
    private bool m_takenDamage=false;
    private int m_usedSpells=0;
    /// <summary>
    /// These count unshielded hits by each enemy type, not only fatal ones. postGameUpdate adds
    /// them to the matching achievements.
    /// </summary>
    private int m_killedByPiranha=0;
    private int m_killedByJellyfish = 0;
    private int m_killedByMutant = 0;
    private int m_usedFish = 0;
    private int m_totalPickups = 0;
    /// <summary>
    /// Called when the boss is defeated. It marks the kill for DefeatBoss, the Boss_1 and Boss_10
    /// achievements and the BossLevel increment in postGameUpdate. It also adds the reward to this
    /// run's gems and floats a gem icon with the reward amount from the boss toward the gem
    /// counter.
    /// </summary>
    internal void KilledBoss(int gemReward)
    {
        m_killedBoss = true;
        createNumberedFadingObject(m_bossBattle.m_boss.RootObject.transform.position, Common.IOTemplatesManager.getTemplate(1).GameObjectMaster, new Vector3(0.09f, 0.09f, 0.0f), 0.8f, 0.5f,gemReward,1.0f,new Vector3(150,0,0));

        // Added to m_gemsCollected rather than the wallet directly. postGameUpdate moves the whole
        // run total into the wallet at the end.
        m_gemsCollected += gemReward;
        m_lblGems.text = m_gemsCollected.ToString();
    }
    private bool m_killedBoss;
    private int m_gemsCollected;
    /// <summary>
    /// m_lives includes the life in use, so playerHit ends the run when it reaches 0. m_livesBought
    /// only feeds the analytics event.
    /// </summary>
    private int m_lives;
    private int m_livesBought;
    /// <summary>
    /// Number of further hits the shield absorbs. turnOnShield only raises it and damageShield
    /// lowers it by one per hit.
    /// </summary>
    private int m_shieldStrength;
    private float m_speedUpTimer;
    private float m_speedUpAmount;
    private float m_timeFreezeTimer;
    private float m_collisionRecoveryTimer;

    /// <summary>
    /// True when any challenge of the loaded level is FinishInTime. It shows the HUD clock and the
    /// tally clock summary.
    /// </summary>
    private bool m_timedLevel;
    private LoadingPhase m_loadingPhase;
    public LoadingPhase CurrentLoadingPhase
    {
        get { return m_loadingPhase; }
        set { m_loadingPhase = value; }
    }

    private GameObject m_BossSpell;
    private GameObject m_objBtnBack;
    private GameObject m_objBtnBackRight;
    private GameObject m_objBtnContinue;
    private GameObject m_objBtnPlay;
    private GameObject m_objBtnRestart;
    private GameObject m_objBtnRestartLarge;
    private GameObject m_objBtnContinueMap;
    private GameObject m_objBtnMainMenu;
    private GameObject m_objBtnMainMenuLeft;
    private GameObject m_objGemsSummaryRoot;
    private GameObject m_objTimerSummaryRoot;
    private GameObject m_objBtnAddLife;
    /// <summary>
    /// Its anchors are moved per mode, so the panel sits lower on the challenge screen than on the
    /// pause and tally screens.
    /// </summary>
    private UISprite m_imgRewardPanel;
    private GameObject m_objShopPanel;
    private GameObject m_objSeabed;

    public Camera m_camera;

    private GameObject m_cameraMountingGame;
    private GameObject m_cameraMountingStart;
    private GameObject m_cameraMountingEnd;
    private GameObject m_cameraMountBoss;
    public GameObject CameraMountBoss
    {
        get { return m_cameraMountBoss; }
        set { m_cameraMountBoss = value; }
    }
    /// <summary>
    /// In boss levels this retry popup takes the place of the revive panel when the player dies.
    /// </summary>
    private GameObject m_retryBossBattlePopup;

    /// <summary>
    /// Set to 4 seconds by startLevel and counted down in updateGame. While it is above zero the
    /// camera stays on the start mount and input is ignored. The character appears once the
    /// countdown falls to m_timeTakenToReachRaceStart.
    /// </summary>
    private float m_preGameTimer;

    private GameObject m_endGameLookatTarget;

    private NonLoopingFlythroughController m_pregameFlythrough;

    internal FairyTemplate m_fairyTemplate;
    private GameObject m_objClockRoot;
    private UILabel m_lblClock;

    /// <summary>
    /// m_touchDownPos is where the current press began, and m_lastTouchPos is the latest known
    /// pointer position. updateInput measures swipes as the difference between them.
    /// </summary>
    private Vector2 m_touchDownPos;
    private Vector2 m_lastTouchPos;
    private GameObject m_objHudRoot;
    private GameObject m_audioListener;
    private GameObject m_objPauseRoot;
    private GameObject m_objReviveRoot;
    private GameObject m_objBossPausedRoot;
    private GameObject m_objReviveQuestion;
    private GameObject m_objReviveConfirm;
    internal TutorialManager m_tutorialManager;
    private UIPanel m_pnlPause;

    /// <summary>
    /// The first target in the player's packed slot, found by updateLevel. It decides which spell
    /// highlighter lights, and setupSpell uses its distance to shorten a cast.
    /// </summary>
    private InteractiveObject m_currentTargetObject;
    private bool m_levelFinished;
    private GameObject m_hudRoot;

    public bool m_highDetail = true;


    private GameMode m_gameMode;
    public GameMode CurrentGameMode
    {
        get { return m_gameMode; }
    }

    public float CurrentProgress
    {
        get
        {
            if (m_playerCoursePosition != null)
            {
                return m_playerCoursePosition.TotalProgress;
            }
            return 0.0f;
        }
    }

    public static Shader m_TransparentShader;

    private AudioSource m_backgroundMusic;
    private AudioSource m_pauseMusic;
    private AudioSource m_tallySFX;

    /// <summary>
    /// m_touchDown is true from a press until a swipe is recognised or the press ends.
    /// m_touchButton remembers that a finger was down while the tap-only tutorial lock is active.
    /// </summary>
    private bool m_touchDown;
    private bool m_touchButton;
    private UIButton[] m_btnFishes = new UIButton[NUM_SPELL_ICONS];
    /// <summary>
    /// Incremented on each confirmed revive. It feeds the DoNotRevive challenge, the revive
    /// achievements and analytics.
    /// </summary>
    private int m_revived = 0;
    private UIButton[] m_btnSpells = new UIButton[NUM_SPELL_ICONS];
    /// <summary>
    /// Spells picked up during the run. They are added on top of the saved stock and spent before
    /// it. clearTempSpells discards them on the challenge screen, at run start and at tally, so
    /// they are never saved.
    /// </summary>
    private int[] m_tempSpells=new int[NUM_SPELL_ICONS];

    private GameObject	m_objShield;

    private List<Spell> m_spells = new List<Spell>();
    /// <summary>
    /// Objects that hideTutorialButtons deactivated last time. The next call reactivates them
    /// before it hides the current tutorial list.
    /// </summary>
    private List<GameObject> m_currentHiddenButtons=new List<GameObject>();

    private GameObject m_lblNumberMaster;

    /// <summary>
    /// The celebration timer runs 2.7 seconds after the track's Finished state. When it expires
    /// m_postGame becomes true and the character moves on toward the portal.
    /// </summary>
    private float m_postGameCelebrationTimer;
    private bool m_postGame;

    /// <summary>
    /// Forces updateLevel to recompute the spell highlighters even when the target is unchanged. It
    /// is set whenever the spell stock changes.
    /// </summary>
    private bool m_spellTotalChanged;
    /// <summary>
    /// Only the y component is used. Once m_postGame is set, setPlayerObjectsPosition steers the
    /// character to the portal's height.
    /// </summary>
    private Vector3 m_endGamePortalPos = Vector3.zero;
    private GameObject[] m_highlighterSpells =new GameObject[NUM_SPELL_ICONS];

    private UILabel[] m_lblNumFishes = new UILabel[NUM_SPELL_ICONS];
    private UILabel[] m_lblNumPausedFishes = new UILabel[NUM_SPELL_ICONS];
    private UILabel[] m_lblNumSpells = new UILabel[NUM_SPELL_ICONS];
    private UILabel[] m_lblSpellCost = new UILabel[NUM_SPELL_ICONS];
    private UILabel[] m_lblNumPausedSpells = new UILabel[NUM_SPELL_ICONS];
    /// <summary>
    /// Three icons show up to MAX_LIVES minus one spare lives. updateVisibleLives fills them from
    /// index 2 downward.
    /// </summary>
    private UISprite[] m_imgLives = new UISprite[3];
    private UISprite[] m_imgPauseLives = new UISprite[3];

    private UILabel m_lblReviveCost;

    private UISprite m_imgSpriteIcon;
    private UISprite m_imgPauseSpriteIcon;

    //analytics per spell
    private int[] m_analyticsSpellBrought = new int[NUM_SPELL_ICONS];
    private int[] m_analyticsSpellCollected = new int[NUM_SPELL_ICONS];
    private int[] m_analyticsSpellFired = new int[NUM_SPELL_ICONS];
    private int[] m_analyticsSpellHit = new int[NUM_SPELL_ICONS];

    private UILabel[] m_lblStar= new UILabel[3];
    private UISprite[] m_imgStar= new UISprite[3];


    /// <summary>
    /// Seconds the character needs at default speed to get from START_OFFSET to the end of section
    /// template 3, computed in Init. The player stays still until the countdown falls below this
    /// value, then moves and arrives as the countdown ends.
    /// </summary>
    private float m_timeTakenToReachRaceStart = 0;
    private Shader m_unlitTextured;
    private bool m_playedEntryParticles;
    private float m_starRevealTimer;
    private int m_starRevealCount;
    /// <summary>
    /// Indices of challenges newly met this run. The Tally case of updateGame reveals one every 0.5
    /// seconds.
    /// </summary>
    private Queue<int> m_starReveals = new Queue<int>();
    /// <summary>
    /// Spell number of the previous cast, or -1 after startLevel. setupSpell tells Spell whether
    /// this cast repeats the same spell.
    /// </summary>
    private int m_lastSpellCast = -1;
    /// <summary>
    /// m_inBossBattle is true only while a BossBattle object exists. m_bossInLevel stays true for
    /// the whole of a level that has a boss battle.
    /// </summary>
    private bool m_inBossBattle;
    private bool m_bossInLevel;
    private BossBattle m_bossBattle;
    private UISprite m_imgSpell4Sprite;
    private GameObject m_objSpell4Root;
    private GameObject m_objBossHealthRoot;
    internal BossTemplateManager m_bossTemplateManager;
    /// <summary>
    /// Seconds left of the Maelstrom effect. While above zero, both slot axes and the animation
    /// direction are reversed.
    /// </summary>
    private float m_invertControlsTimer;
	/// <summary>
	/// The pause button's screen rectangle, computed once in Init. Boss counter-phase taps inside
	/// it are not turned into spell casts.
	/// </summary>
	private Bounds m_pauseBtnMask;



    // Use this for initialization
    public void Start () {
        // The rename lets path lookups such as "GameController/track" and "GameController/UI
        // Root/..." resolve whatever the scene calls this object. This is why Start must run
        // before Init.
        gameObject.name = "GameController";
        Common.Find(gameObject, "UI Root").SetActive(true);

        for(int i=0;i<NUM_SPELL_ICONS;i++)
        {
            // The highlighters are found by name under this object and hidden until updateLevel
            // decides that a target matches an available spell.
            m_highlighterSpells[i] = Common.Find(gameObject, "highlightSpell" + (i + 1));
            m_highlighterSpells[i].SetActive(false);
        }

        // m_unlitTextured is applied to the flying pickup copies in createMoveableObject.
        // m_TransparentShader is static, so it is shared with other code through the class.
        m_unlitTextured = Shader.Find("Self-Illumin/Diffuse");
        m_lblNumberMaster = Resources.Load<GameObject>("lblNumber");
        m_TransparentShader = Shader.Find("Transparent/Diffuse");
        m_bossTemplateManager = new BossTemplateManager();
    }

    /// <summary>
    /// The new mode is stored before the switch, so every helper called from a case sees it. The
    /// calls after the switch run last, so tutorial-hidden buttons are hidden again even after a
    /// case has re-enabled their parents.
    /// </summary>
    public void ChangeMode(GameMode newMode)
    {
        GameMode oldMode = m_gameMode;
        m_gameMode = newMode;

        switch (m_gameMode)
        {
            case GameMode.Normal:
                // ChallengeScreen and Tally set this clip region to the full screen, while Normal
                // and Paused reset it to zero.
                m_pnlPause.baseClipRegion = Vector4.zero;

                // All three spell buttons are shown first. The boss checks below may then hide
                // them again.
                for (int i = 0; i < NUM_SPELL_ICONS; i++)
                {
                    m_btnSpells[i].gameObject.SetActive(true);
                }
                m_objPauseRoot.SetActive(false);
                m_objBossPausedRoot.SetActive(false);
                m_retryBossBattlePopup.SetActive(false);
                m_objReviveRoot.SetActive(false);
                m_objHudRoot.SetActive(true);
                m_objImgGemsBack.SetActive(true);
                setGameCameras();
                m_objShopPanel.SetActive(false);
                // Returning from Reviving keeps the current in-game track going instead of calling
                // playMusic again. Other entries into Normal start the track picked by
                // AudioManager.TrackNumber, so values 0 to 3 give "In Game Music 1" to "4".
                if (oldMode != GameMode.Reviving)
                {
                    playMusic("In Game Music " + (AudioManager.TrackNumber + 1), true);
                }
                if (m_level.HasBossBattle)
                {
                    m_BossSpell.SetActive(true);
                }

                // Refreshes the stored pointer position from a finger already on screen. Clearing
                // m_touchDown at the end of this case means a press begun on a menu cannot
                // complete as a swipe.
                if (Input.touchCount > 0)
                {
                    m_lastTouchPos = Input.GetTouch(0).position;
                }

                // In a boss level the regular spell buttons stay hidden. The boss health bar and
                // boss spell button show only while the battle itself runs.
                if (m_inBossBattle || m_bossInLevel)
                {
                    m_objBossHealthRoot.SetActive(m_inBossBattle);
               

                    for (int i = 0; i < NUM_SPELL_ICONS; i++)
                    {
                       m_btnSpells[i].gameObject.SetActive(false);
                    }
                    m_BossSpell.SetActive(m_inBossBattle);
                }
                else if (m_level.HasBossBattle)
                {
                    for (int i = 0; i < NUM_SPELL_ICONS; i++)
                    {
                        m_btnSpells[i].gameObject.SetActive(true);
                    }
                    m_BossSpell.SetActive(false);
                }


                m_touchDown = false;
                    
                break;
            case GameMode.Paused:
			    // The pause screen hides the HUD spell buttons, shows Continue and a Restart gated
			    // by setCanRestart, and fills the star rows from saved progress.
			    m_pnlPause.baseClipRegion =  Vector4.zero;
                m_imgRewardPanel.bottomAnchor.Set(0.195f,0);
                m_imgRewardPanel.topAnchor.Set(0.403f, 0);
                m_objBtnBack.SetActive(true);
                m_objBtnBackRight.SetActive(false);
                m_objPauseRoot.SetActive(true);
                m_objBossPausedRoot.SetActive(false);
                m_retryBossBattlePopup.SetActive(false);
                m_objReviveRoot.SetActive(false);
                m_objBtnContinue.SetActive(true);
                m_objBtnPlay.SetActive(false);
                m_objBtnRestart.SetActive(true);
                setCanRestart(m_objBtnRestart);
                m_objBtnRestartLarge.SetActive(false);
                m_objBtnContinueMap.SetActive(false);
                m_objBtnMainMenu.SetActive(false);
                m_objShopPanel.SetActive(true);

                m_objGemsSummaryRoot.SetActive(true);
                m_objTimerSummaryRoot.SetActive(false);

				m_objImgGemsBack.SetActive(false);

                for (int i = 0; i < NUM_SPELL_ICONS; i++)
                {
                    m_btnSpells[i].gameObject.SetActive(false);
                }

                // GetStarsForLevel is indexed by challenge, and the loop reads Challenges and
                // ChallengeParam at 0 to 2. Every level therefore needs at least three challenges.
                bool[] pausedStars = SavedGameState.GetStarsForLevel(m_levelNo.ToString());
                for(int i=0;i<3;i++)
                {
                    if(pausedStars[i])
                    {
                        m_imgStar[i].enabled=true;
                    }
                    else
                    {
                        m_imgStar[i].enabled = false;
                    }

                    string challengeText ="";
                    // Time challenges show their limit as m:ss. For example, 65 gives Floor(65 /
                    // 60) = 1 and 65 % 60 = 5, padded to "05", so the text shows 1:05.
                    if(m_level.Challenges[i].IsTime)
                    {
                        challengeText = string.Format(Localization.Get(m_level.Challenges[i].Description), 
                            Mathf.Floor(m_level.ChallengeParam[i]/60).ToString("F0") + ":" + (m_level.ChallengeParam[i] % 60).ToString("F0").PadLeft(2, '0'));
                    }
                    else
                    {
                        challengeText = string.Format(Localization.Get(m_level.Challenges[i].Description), m_level.ChallengeParam[i]);
                    }
                    // Padding every star label to four lines keeps the three rows aligned whatever
                    // length each translated text has.
                    paddedWrappedText(m_lblStar[i],challengeText,4);
                }

                GameObject pausedGemsNew = GameObject.Find("GameController/UI Root/Pause Menu/imgRewardPanel/imgGemNew/lblGemsNew");
                pausedGemsNew.GetComponent<UILabel>().text = m_lblGems.text;

                UILabel pausedLevelName = GameObject.Find("GameController/UI Root/Pause Menu/imgChallengeBackground/lblLevelName").GetComponent<UILabel>();
                pausedLevelName.text = string.Format(Localization.Get("CHAL_SCR_LEVEL_NO"), m_levelLabel);
                playMusic("Challenge and Pause Screen Music 1", false);
                // Boss levels replace the normal pause menu with the boss pause panel, after all
                // of the setup above.
                if (m_inBossBattle || m_bossInLevel)
                {
                    m_objPauseRoot.SetActive(false);
                    m_objBossPausedRoot.SetActive(true);
                    m_objBossHealthRoot.SetActive(false);
                }
                break;
            case GameMode.ChallengeScreen:
				// The pre-run screen. In boss levels btnPlayPressed starts the run at once. That
				// re-enters ChangeMode, so m_gameMode is already Normal when the rest of this case
				// runs, and the calls after the switch see Normal.
				m_pnlPause.baseClipRegion = new Vector4(0,0,Screen.width,Screen.height);
                m_imgRewardPanel.bottomAnchor.Set(0.2995f, 0);
                m_imgRewardPanel.topAnchor.Set(0.5075f, 0);

                m_objBtnBack.SetActive(true);
                m_objBtnBackRight.SetActive(false);
                m_retryBossBattlePopup.SetActive(false);

				if(m_bossBattle != null || m_bossInLevel)
				{
                    m_objPauseRoot.SetActive(false);
                    m_objBossPausedRoot.SetActive(false);
					btnPlayPressed();
				}
				else
				{
                    m_objPauseRoot.SetActive(true);
                    m_objBossPausedRoot.SetActive(false);
				}
                m_objReviveRoot.SetActive(false);
                m_objBtnContinue.SetActive(false);
                m_objBtnPlay.SetActive(true);
                setCanRestart(m_objBtnPlay);
                m_objBtnRestart.SetActive(false);
                m_objBtnRestartLarge.SetActive(false);
                m_objBtnContinueMap.SetActive(false);
                m_objBtnMainMenu.SetActive(true);
                m_objBtnMainMenuLeft.SetActive(false);
                m_objGemsSummaryRoot.SetActive(false);
                m_objTimerSummaryRoot.SetActive(false);
                m_objShopPanel.SetActive(true);
                m_objImgGemsBack.SetActive(false);

                m_objBossHealthRoot.SetActive(false);
                m_BossSpell.SetActive(false);

				setGameCameras();
				// The course position is recreated before setLookAt reads its GridOffset.y, which
				// is 10.935, so the flythrough looks at the fresh start point.
				resetStartPoint();
				m_pregameFlythrough.resetPos();
                m_pregameFlythrough.setLookAt(new Vector3(0, m_playerCoursePosition.GridOffset.y, Common.START_OFFSET));
                // Activates the sections around the start, so they are visible during the
                // challenge screen.
                updateLevel();

                bool[] challengeStars = SavedGameState.GetStarsForLevel(m_levelNo.ToString());
                for (int i = 0; i < 3; i++)
                {
                    if (challengeStars[i])
                    {
                        m_imgStar[i].enabled = true;
                    }
                    else
                    {
                        m_imgStar[i].enabled = false;
                    }

                    string challengeText = "";
                    if(m_level.Challenges[i].IsTime)
                    {
                        challengeText = string.Format(Localization.Get(m_level.Challenges[i].Description), 
                            Mathf.Floor(m_level.ChallengeParam[i]/60).ToString("F0") + ":" + (m_level.ChallengeParam[i] % 60).ToString("F0").PadLeft(2, '0'));
                    }
                    else
                    {
                        challengeText = string.Format(Localization.Get(m_level.Challenges[i].Description), m_level.ChallengeParam[i]);
                    }
                    paddedWrappedText(m_lblStar[i],challengeText,4);
                }

                UILabel challengeLevelName = GameObject.Find("GameController/UI Root/Pause Menu/imgChallengeBackground/lblLevelName").GetComponent<UILabel>();
                if(m_level.HasBossBattle)
                {
                    challengeLevelName.text = "Tritannus "+(SavedGameState.BossLevel+1).ToString();
                }
                else
                {
                    challengeLevelName.text = string.Format(Localization.Get("CHAL_SCR_LEVEL_NO"), m_levelLabel);
                }
                    
                // Lives go back to START_LIVES on every challenge screen. Lives bought on this
                // screen survive into the run, because startLevel does not reset m_lives.
                m_lives = START_LIVES;
                resetAnimation();
                clearTempSpells();

                Common.logDebug("found "+m_tutorialManager.m_hiddenButtons.Count+" hidden buttons");
				if(m_playerCoursePosition!=null)
				{
                    m_playerCoursePosition.TotalProgress = 0.0f;
				}
                
                m_tutorialManager.reset();

                // Cycles 0, 1, 2, 3, 0 and so on, so each new run's Normal mode plays the next of
                // the four in-game tracks.
                AudioManager.TrackNumber = (AudioManager.TrackNumber + 1) % 4;
                playMusic("Challenge and Pause Screen Music 1", false);
                for (int i = 0; i < NUM_SPELL_ICONS; i++)
                {
                    m_btnSpells[i].gameObject.SetActive(false);
                }
                break;
            case GameMode.Tally:
				// The end-of-run screen. It decides new stars, saves them, may post a score, and
				// shows the gem and clock summary before the run's temporary state is cleared.
				m_pnlPause.baseClipRegion = new Vector4(0,0,Screen.width,Screen.height);
                m_imgRewardPanel.bottomAnchor.Set(0.195f, 0);
                m_imgRewardPanel.topAnchor.Set(0.403f, 0);
				setGameCameras();
				m_objImgGemsBack.SetActive(false);
                m_retryBossBattlePopup.SetActive(false);

                if (m_bossBattle != null || m_bossInLevel)
                {
                    m_objPauseRoot.SetActive(false);
                    m_objBossPausedRoot.SetActive(false);
                    btnPlayPressed();
                }
                else
                {
                    m_objPauseRoot.SetActive(true);
                    m_objBossPausedRoot.SetActive(false);
                }
				
                m_objReviveRoot.SetActive(false);
                m_objBtnContinue.SetActive(false);
                m_objBtnPlay.SetActive(false);
                m_objBtnBackRight.SetActive(false);
                m_objShopPanel.SetActive(true);

                m_objGemsSummaryRoot.SetActive(true);
                m_objBossHealthRoot.SetActive(false);
                m_objTimerSummaryRoot.SetActive(m_timedLevel);

                // A finished level offers the map and a small restart. A failed run offers back
                // and a large restart instead.
                if (m_levelFinished)
                {
                    m_objBtnMainMenu.SetActive(false);
                    m_objBtnMainMenuLeft.SetActive(true);
                    m_objBtnBack.SetActive(false);
                    m_objBtnRestartLarge.SetActive(false);
                    m_objBtnRestart.SetActive(true);
                    setCanRestart(m_objBtnRestart);
                    m_objBtnContinueMap.SetActive(true);

                }
                else
                {
                    m_objBtnMainMenu.SetActive(true);
                    m_objBtnMainMenuLeft.SetActive(false);
                    m_objBtnBack.SetActive(true);
                    m_objBtnRestartLarge.SetActive(true);
                    setCanRestart(m_objBtnRestartLarge);
                    m_objBtnRestart.SetActive(false);
                    m_objBtnContinueMap.SetActive(false);
                }
                m_starReveals.Clear();
                m_starRevealCount = 0;

                bool[] tallyStars = SavedGameState.GetStarsForLevel(m_levelNo.ToString());
                for (int i = 0; i < 3; i++)
                {
                    // Stars earned before stay lit. New ones start hidden and are queued so that
                    // updateGame reveals them with sound.
                    bool alreadyEarned = tallyStars[i];

                    if (alreadyEarned)
                    {
                        m_imgStar[i].enabled = true;
                    }
                    else
                    {
                        //check level challenges
                        bool complete = m_levelFinished && checkChallenge(i);
                        // Challenges only count when the portal was reached. A failed run never
                        // earns new stars, even when its counters would meet a target.
                        if (complete)
                        {
                            // The saved array is changed in place, so SetStarsForLevel below
                            // stores the union of old and new stars.
                            tallyStars[i] = true;
                           m_imgStar[i].enabled = false;
                            m_starReveals.Enqueue(i);
                        }
                        else
                        {
                            m_imgStar[i].enabled = false;
                        }
                    }

                    // Runs on each pass of the loop once something is queued. The first reveal
                    // therefore comes 0.5 seconds after the tally appears.
                    if (m_starReveals.Count > 0)
                    {
                        m_starRevealTimer = 0.5f;
                    }

                    string challengeText = "";
                    if(m_level.Challenges[i].IsTime)
                    {
                        challengeText = string.Format(Localization.Get(m_level.Challenges[i].FinishedDescription), 
                            Mathf.Floor(m_level.ChallengeParam[i]/60).ToString("F0") + ":" + (m_level.ChallengeParam[i] % 60).ToString("F0").PadLeft(2, '0'));
                    }
                    else
                    {
                        // Non-time finished texts also get the player's progress, capped by
                        // getChallengeTotal at the target.
                        challengeText = string.Format(Localization.Get(m_level.Challenges[i].FinishedDescription), m_level.ChallengeParam[i],getChallengeTotal(i));
                    }
                    paddedWrappedText(m_lblStar[i],challengeText,4);
                }

                //save it
                if (m_levelFinished)
                {
                    // Stars are only saved for a finished level. Failed runs leave saved progress
                    // untouched.
                    SavedGameState.SetStarsForLevel(m_levelNo.ToString(), tallyStars);

                    // The highest index only advances for non-boss levels and only past its old
                    // value. Replaying an earlier level therefore posts nothing.
                    if (m_currentLevelIndex>SavedGameState.HighestLevelIndex&&!m_level.HasBossBattle)
                    {
                        SavedGameState.HighestLevelIndex = m_currentLevelIndex;
                        // The score is only posted when a WebServiceManager object with a
                        // FacebookManager component exists in the scene. Otherwise the step is
                        // skipped silently.
                        GameObject webRoot = GameObject.Find("WebServiceManager");
                        FacebookManager webManagerScript = null;
                        if (webRoot != null)
                        {
                            webManagerScript = webRoot.GetComponent<FacebookManager>();
                        }
                        
                        if (webManagerScript != null)
                        {
                            webManagerScript.postScore(m_currentLevelIndex + 1);
                           
                        }
                    }
                }

                UILabel tallyLevelName = GameObject.Find("GameController/UI Root/Pause Menu/imgChallengeBackground/lblLevelName").GetComponent<UILabel>();
                if (m_levelFinished)
                {
                    tallyLevelName.text = string.Format(Localization.Get("CHAL_SCR_LEVEL_COMP"), m_levelLabel);


                }
                else
                {
                    tallyLevelName.text = string.Format(Localization.Get("CHAL_SCR_LEVEL_FAIL"), m_levelLabel);
                }
                GameObject tallyGemsNew = GameObject.Find("GameController/UI Root/Pause Menu/imgRewardPanel/imgGemNew/lblGemsNew");
                // The label still holds this run's gem count here. It is reset to "0" a few lines
                // below, after being copied.
                tallyGemsNew.GetComponent<UILabel>().text = "+ " + m_lblGems.text;

                // The HUD clock's final text is copied into the summary, then the HUD clock is
                // reset for the next run.
                if(m_objTimerSummaryRoot.activeSelf)
                {
                    GameObject clockUI = GameObject.Find("GameController/UI Root/Pause Menu/imgClock/lblClock");
                    if (clockUI != null)
                    {
                        clockUI.GetComponent<UILabel>().text = m_lblClock.text;
                        m_lblClock.text = "0:00";
                    }
                    else
                    {
                        Debug.LogError("couldn't find lblClock");
                    }
                }
                // Temporary spells are dropped at the end of the run, so unspent pickups do not
                // carry over.
                clearTempSpells();
                m_lblGems.text = "0";
                for (int i = 0; i < NUM_SPELL_ICONS; i++)
                {
                    m_btnSpells[i].gameObject.SetActive(false);
                }
                playMusic("Tally Screen Music 1",false);
                break;
            case GameMode.Reviving:
                // Entered from playerHit when the last life is lost. It starts the DYING_TIME
                // countdown, and updateGame shows the revive panel at PAUSING_TIME. The cost shown
                // comes from Common.getReviveCost, or the free text during tutorials.
                m_objReviveRoot.SetActive(false);
                m_objHudRoot.SetActive(true);
                m_objShopPanel.SetActive(true);
                m_objImgGemsBack.SetActive(false);
                m_reviveTimer = DYING_TIME;
                if (m_tutorialManager.m_freeRevive)
                {
                    m_lblReviveCost.text = Localization.Get("REVIVE_FREE");
                }
                else
                {
                    m_lblReviveCost.text = Common.getReviveCost(m_currentLevelIndex).ToString();
                }
                break;
        }

        // Every mode change reaches the tutorial manager, which may change m_hiddenButtons before
        // hideTutorialButtons reads them.
        m_tutorialManager.changeGameMode(m_gameMode);
        updateVisibleLives();
		hideTutorialButtons();
    }

    /// <summary>
    /// Boss levels spend a BossTokens in startLevel, so restart or play is only enabled while at
    /// least one token is left. Non-boss levels always enable the button. SetState keeps its look
    /// in step with its enabled flag.
    /// </summary>
    private void setCanRestart(GameObject btnObject)
    {
        bool enoughTokens = (!m_level.HasBossBattle || SavedGameState.BossTokens > 0);


        UIButton btn = btnObject.GetComponent<UIButton>();
        btn.enabled = enoughTokens;

        if (enoughTokens)
        {
            btn.SetState(UIButtonColor.State.Normal, true);
        }
        else
        {
            btn.SetState(UIButtonColor.State.Disabled, true);
        }
    }

    /// <summary>
    /// Progress figure for the finished challenge text, capped at the target. For example, 37 gems
    /// against a target of 30 shows 30. Challenge types not listed here return 0.
    /// </summary>
    private int getChallengeTotal(int challengeNo)
    {
        switch(m_level.Challenges[challengeNo].Challenge_id)
        {
            case ChallengeTemplate.LevelChallenge.CollectGems:
                return Math.Min(m_gemsCollected, m_level.ChallengeParam[challengeNo]);

            case ChallengeTemplate.LevelChallenge.CollectPickups:
                return Math.Min(m_totalPickups, m_level.ChallengeParam[challengeNo]);

            case ChallengeTemplate.LevelChallenge.DestroyJellyfish:
                return Math.Min(m_JellyFishKilled, m_level.ChallengeParam[challengeNo]);

            case ChallengeTemplate.LevelChallenge.DestroyMutants:
                return Math.Min(m_MutantsKilled, m_level.ChallengeParam[challengeNo]);

            case ChallengeTemplate.LevelChallenge.DestroyPiranas:
                return Math.Min(m_PiranhasKilled, m_level.ChallengeParam[challengeNo]);

            case ChallengeTemplate.LevelChallenge.SaveBollabies:
                return Math.Min(m_BollabiesCollected, m_level.ChallengeParam[challengeNo]);

            case ChallengeTemplate.LevelChallenge.UseFish:
                return Math.Min(m_usedFish, m_level.ChallengeParam[challengeNo]);

            case ChallengeTemplate.LevelChallenge.UseSpells:
                return Math.Min(m_usedSpells, m_level.ChallengeParam[challengeNo]);

        }
        return 0;
    }

    /// <summary>
    /// Non-breaking spaces become normal spaces so Wrap can break lines there. One newline is added
    /// per missing line. For example, 2 wrapped lines with numLines 4 gets two "\n". Text with more
    /// lines than numLines is left as wrapped.
    /// </summary>
    private void paddedWrappedText(UILabel label, string text, int numLines)
    {
        text = text.Replace('\u00A0', ' ');
        string wrappedText = string.Empty;
        Common.logDebug(text);
        label.Wrap(text, out wrappedText);
        string[] strLines = wrappedText.Split('\n');
        
        for (int i = 0; i < numLines-strLines.Length; i++)
        {
            wrappedText += "\n";
        }
        label.text = wrappedText;
    }

    /// <summary>
    /// Previously hidden buttons are reactivated first. GameObject.Find only returns active
    /// objects, so a button hidden last time could not be found again without this step.
    /// </summary>
    internal void hideTutorialButtons()
    {
        for (int i = 0; i < m_currentHiddenButtons.Count; i++)
        {
            m_currentHiddenButtons[i].SetActive(true);
        }

        m_currentHiddenButtons.Clear();

        if(m_tutorialManager!=null)
        {
            for (int i = 0; i < m_tutorialManager.m_hiddenButtons.Count; i++)
            {
                GameObject button = GameObject.Find(m_tutorialManager.m_hiddenButtons[i]);
                if (button != null)
                {
                    button.SetActive(false);
                    m_currentHiddenButtons.Add(button);
                }
   
            }
        }

        Common.logDebug("current hidden buttons = " + m_currentHiddenButtons.Count + "," + m_tutorialManager.m_hiddenButtons.Count);

    }

    /// <summary>
    /// Zeroing each entry and then calling checkSpellStock keeps the HUD and pause labels and
    /// button states in step with the saved stock alone.
    /// </summary>
    void clearTempSpells()
    {
        for (int i = 0; i < NUM_SPELL_ICONS; i++)
        {
            m_tempSpells[i] = 0;
            checkSpellStock(i);
        }
    }

    /// <summary>
    /// Available count is saved stock plus temporary stock. The spell button is disabled, and
    /// greyed through SetState, at exactly zero.
    /// </summary>
    void checkSpellStock(int spell_id)
    {
        m_lblNumSpells[spell_id].text = (SavedGameState.SpellCount(spell_id)+m_tempSpells[spell_id]).ToString();
        m_lblNumPausedSpells[spell_id].text = (SavedGameState.SpellCount(spell_id) + m_tempSpells[spell_id]).ToString();
        if (SavedGameState.SpellCount(spell_id)+m_tempSpells[spell_id] == 0)
        {
            m_btnSpells[spell_id].enabled = false;
            m_btnSpells[spell_id].SetState(UIButtonColor.State.Disabled, true);

        }
        else
        {
            m_btnSpells[spell_id].enabled = true;
            m_btnSpells[spell_id].SetState(UIButtonColor.State.Normal, true);
        }
    }

    /// <summary>
    /// Same scheme as checkSpellStock for fish, with no temporary stock and only the enabled flag
    /// toggled.
    /// </summary>
    void checkFishStock(int fish_id)
    {
        m_lblNumFishes[fish_id].text = SavedGameState.FishCount(fish_id).ToString();
        m_lblNumPausedFishes[fish_id].text = SavedGameState.FishCount(fish_id).ToString();

        if (SavedGameState.FishCount(fish_id) == 0)
        {
            m_btnFishes[fish_id].enabled = false;

        }
        else
        {
            m_btnFishes[fish_id].enabled = true;
        }
    }

    public void updateVisibleLives()
    {
        // Icons light from index 2 downward for lives minus one. For example, 2 lives light icon 2
        // only, 4 lives light all three, and 1 life lights none.
        for (int i = 0; i < 3; i++)
        {
            m_imgLives[2-i].enabled = i < m_lives-1;
            m_imgPauseLives[2 - i].enabled = i < m_lives-1;
        }
        // The add-life button only appears on the challenge screen below MAX_LIVES, replacing the
        // fairy icon. Its cost label shows 0 when free, else 50, matching what btnAddLife1Pressed
        // charges.
        if (m_gameMode == GameMode.ChallengeScreen && m_lives < MAX_LIVES)
        {
            m_objBtnAddLife.SetActive(true);
            m_imgSpriteIcon.enabled = false;
            m_imgPauseSpriteIcon.enabled = false;
            GameObject lifeCost = GameObject.Find("GameController/UI Root/Pause Menu/imgLifeBack/btnAddLife/imgLifeCost/lblLifeCost");
            if (lifeCost != null)
            {
                if (m_tutorialManager.m_freeExtraLife)
                {
                    lifeCost.GetComponent<UILabel>().text = 0.ToString();
                }
                else
                {
                    lifeCost.GetComponent<UILabel>().text = 50.ToString();
                }
            }
        }
        else
        {
            m_objBtnAddLife.SetActive(false);
            m_imgSpriteIcon.enabled = true;
            m_imgPauseSpriteIcon.enabled = true;
        }

    }

    public void destroyAllGameObjects()
    {
        GameObject objTrack = GameObject.Find("GameController/track");
        // In play mode Destroy only takes effect at the end of the frame, so childCount and the
        // child indices stay stable during this loop.
        for (int i = 0; i < objTrack.transform.childCount; i++)
        {
            if (Application.isPlaying)
            {
                Destroy(objTrack.transform.GetChild(i).gameObject);
            }
            else
            {
                DestroyImmediate(objTrack.transform.GetChild(i).gameObject);
            }
        }
    }

    /// <summary>
    /// Clears the track, reads the level text from a valid patch or from Resources levels/level{n},
    /// and parses it into a new Level bound to the chosen fairy template. Init must have run first,
    /// because it sets m_fairyTemplate, m_lblGems and m_objClockRoot.
    /// </summary>
    public void loadLevel()
    {
        destroyAllGameObjects();
        Common.logDebug("loading " + m_levelNo);

        string contents;
        //open patch file
        if (Patcher.IsPatched && Patcher.IsPatchValid)
        {
            MemoryStream memStream = Patcher.getPatchedFileStream("level" + m_levelNo + ".txt");
            byte[] bytes = memStream.ToArray();
            contents = System.Text.Encoding.UTF8.GetString(bytes);    
        }
        else
        {
            TextAsset levelAsset = Resources.Load<TextAsset>("levels/level" + m_levelNo);
            StringReader reader = new StringReader(levelAsset.text);
            contents = reader.ReadToEnd();
        }

        // m_level is replaced on each load. Every later use of Paths, Challenges and HasBossBattle
        // reads this new object.
        m_level = new Level(m_levelNo, "currentLevel");
        m_level.loadJSON(JSONObject.Parse(contents),m_fairyTemplate);

        m_lblGems.text = "0";
        m_timedLevel=false;
    	// Any FinishInTime challenge makes the level timed, which shows the HUD clock and the
    	// tally clock summary.
    	for(int i=0;i<m_level.Challenges.Length;i++)
        {
            if(m_level.Challenges[i].Challenge_id==ChallengeTemplate.LevelChallenge.FinishInTime)
            {
                m_timedLevel = true;
            }
        }

        if(m_timedLevel)
        {
            m_objClockRoot.SetActive(true);
        }
        else
        {
            m_objClockRoot.SetActive(false);
        }
        
        //hack to make it faster at runtime
        StaticBatchingUtility.Combine(GameObject.Find("GameController/track"));
        // Releases assets no longer referenced, such as those of the track objects destroyed at
        // the top.
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Resets every per-run counter, timer and flag, places the character at the start and resets
    /// the level. It does not set m_lives, so each caller sets lives first. btnPlayPressed calls it
    /// before switching to Normal.
    /// </summary>
    public void startLevel()
    {
        m_desiredCharXSlot = 1;
        m_desiredCharYSlot = 1;
        m_gemsCollected = 0;
        m_lblGems.text = "0";
        m_gameTime = 0.0f;
        m_nonPausingGameTime = 0.0f;

        m_JellyFishKilled = 0;
        m_MutantsKilled = 0;
        m_PiranhasKilled = 0;
        m_BollabiesCollected = 0;
        m_takenDamage = false;
        m_usedSpells = 0;
        m_lastSpellCast = -1;

        m_usedFish = 0;
        m_totalPickups = 0;

        m_livesBought = 0;

        m_killedBoss = false;
        m_killedByPiranha = 0;
        m_killedByJellyfish = 0;
        m_killedByMutant = 0;


        m_gemsCollected = 0;
        m_levelFinished = false;
        m_shieldStrength = 0;
        m_speedUpTimer = 0.0f;
        m_speedUpAmount = 0.0f;
        m_revived = 0;
        m_timeFreezeTimer = 0.0f;
        m_collisionRecoveryTimer = 0.0f;
        m_invertControlsTimer = 0.0f;

        m_preGameTimer = 4.0f;//keep simple number for level generation

        m_inBossBattle = false;

        m_postGameCelebrationTimer = 0.0f;
        m_postGame = false;
        m_playedEntryParticles = false;
        m_objShield.SetActive(false);
        clearTempSpells();
        resetStartPoint();
        updateVisibleLives();
        // On a boss path the character root is turned 180 degrees around y, otherwise it faces
        // forward.
        if (m_level.Paths[m_playerCoursePosition.CurrentPathID].BossBattle)
        {
            m_objCharacterRoot.transform.localEulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
        }
        else
        {
            m_objCharacterRoot.transform.localEulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
        }
        
        setPlayerObjectsPosition();
        m_pregameFlythrough.resetPos();

        // The animator can only be queried while the character is active. During the countdown it
        // stays hidden, and updatePreGame resets it later.
        if (m_objCharacterRoot.activeInHierarchy)
        {
            resetAnimation();
        }
        m_level.reset();

        for (int i = 0; i < NUM_SPELL_ICONS; i++)
        {
            m_analyticsSpellBrought[i] = 0;
            m_analyticsSpellCollected[i] = 0;
            m_analyticsSpellFired[i] = 0;
            m_analyticsSpellHit[i] = 0;
        }
        // A token is spent on every start of a boss level, restarts included. setCanRestart and
        // the retry popup disable their buttons when none are left.
        if (m_level.HasBossBattle)
        {
            m_bossInLevel = true;
            SavedGameState.BossTokens--;
    	}
    }

    void resetStartPoint()
    {
        // A fresh position at START_OFFSET and height 10.935. Callers that kept the old object,
        // such as a boss backup, are not affected.
        m_playerCoursePosition = new CoursePosition();
        m_playerCoursePosition.TotalProgress = Common.START_OFFSET;
        m_playerCoursePosition.GridOffset = new Vector3(0.0f, 10.935f, 0.0f);
    }


    void Update()
    {
        switch (m_loadingPhase)
        {
            case LoadingPhase.Preload:
                // Preload shows the loading panel and starts the full-screen movie, picking the
                // silent file when sound effects are off.
                GameObject.Find("GameController/UI Root/pnlLoading").SetActive(true);
                if (AudioManager.SFXOn)
                {
                    Handheld.PlayFullScreenMovie("Wormhole HD 16-9.mp4", Color.black, FullScreenMovieControlMode.Hidden, FullScreenMovieScalingMode.AspectFill);
                }
                else
                {
                    Handheld.PlayFullScreenMovie("Wormhole HD 16-9 No Audio.mp4", Color.black, FullScreenMovieControlMode.Hidden, FullScreenMovieScalingMode.AspectFill);
                }
                m_loadingPhase++;
                break;
            case LoadingPhase.PlayingMovie:
                // This phase only advances, which puts one extra frame between starting the movie
                // and Init.
                m_loadingPhase++;
                break;
            case LoadingPhase.Init:
                // Init must come before Loading because loadLevel depends on the objects it finds.
                Init();
                m_loadingPhase++;
                break;
            case LoadingPhase.Loading:
                loadLevel();
                // The music sources are looked up only after Init has found the audioListener
                // object. playMusic needs them before the first ChangeMode in PostLoading.
                m_backgroundMusic = m_audioListener.transform.FindChild("Ingame Music").GetComponent<AudioSource>();
                m_pauseMusic = m_audioListener.transform.FindChild("Pause Music").GetComponent<AudioSource>();
                m_tallySFX = m_audioListener.transform.FindChild("Tally SFX").GetComponent<AudioSource>();
                m_bossInLevel = m_level.HasBossBattle;
                m_loadingPhase++;
                break;
            case LoadingPhase.PostLoading:
                // Normal levels open on the challenge screen. Boss levels set START_LIVES and
                // start the run at once through btnPlayPressed.
                m_tutorialManager.Initialise();
                if (!m_bossInLevel)
                {
                    ChangeMode(GameMode.ChallengeScreen);
                }
                else
                {
                    m_lives = START_LIVES;
                    btnPlayPressed();
                }
                GameObject.Find("GameController/UI Root/pnlLoading").SetActive(false);
                m_loadingPhase++;
                break;
            case LoadingPhase.Complete:
                updateGame();
                break;
        }
    }

    /// <summary>
    /// background chooses the in-game source, otherwise the pause source, and the other one is
    /// paused. A clip is only reloaded when the name differs. With music off nothing is played or
    /// paused.
    /// </summary>
    void playMusic(string filename, bool background)
    {

        if (AudioManager.MusicOn)
        {
            Common.logDebug("music on");
            if (background)
            {
                if (m_backgroundMusic.clip == null || m_backgroundMusic.clip.name != filename)
                {
                    m_backgroundMusic.clip = Resources.Load<AudioClip>("SoundFX/Music/" + filename);
                }
                m_backgroundMusic.Play();

                if (m_pauseMusic != null)
                {
                    m_pauseMusic.Pause();
                }
            }
            else
            {
                if (m_pauseMusic.clip == null || m_pauseMusic.clip.name != filename)
                {
                    m_pauseMusic.clip = Resources.Load<AudioClip>("SoundFX/Music/" + filename);
                }
                m_pauseMusic.Play();
                if (m_backgroundMusic != null)
                {
                    m_backgroundMusic.Pause();
                }
            }
        }
        else
        {
            Common.logDebug("music off");
        }
    }

    /// <summary>
    /// Loads saved state, resolves the level number and label, finds cameras and character roots,
    /// creates the chosen fairy with its shield and audio, and caches the UI objects used
    /// elsewhere. Everything here must be set before loadLevel and any ChangeMode.
    /// </summary>
    void Init()
    {
        Common.logDebug("init");
        SavedGameState.Load();
        m_highDetail = SavedGameState.HighQuality;
        // A level number of -1 means the last selected level is used.
        if (m_levelNo == -1)
        {
            m_levelNo = 111;

            // TryParse sets its out value to 0 on failure, so 111 is assigned again after a failed
            // parse.
            if(!int.TryParse(SavedGameState.LastSelectedLevel,out m_levelNo))
            {
                m_levelNo=111;
            }
        }

        getLevelLabel();

        m_camera = GameObject.FindWithTag("MainCamera").GetComponent<Camera>();
        m_cameraMountingGame = m_camera.transform.parent.gameObject;
        m_cameraMountingStart = GameObject.Find("BezierStart/FlythroughController/cameraMountStart");
        m_cameraMountingEnd = GameObject.Find("cameraMountEnd");
        m_cameraMountBoss = GameObject.Find("GameController/CharacterPlane/CharacterRoot/cameraMountBoss");
        m_pregameFlythrough = GameObject.Find("BezierStart/FlythroughController").GetComponent<NonLoopingFlythroughController>();

        m_objCharacterPlane = GameObject.Find("GameController/CharacterPlane");
        m_objCharacterRoot = GameObject.Find("GameController/CharacterPlane/CharacterRoot");

        m_endGameLookatTarget = GameObject.Find("GameController/CharacterPlane/CharacterRoot/Look at Point");
        m_audioListener = GameObject.Find("audioListener");

        m_fairyTemplate = Common.FairyTemplateManager.getTemplate(SavedGameState.LastSelectedFairy);

        // The fairy prefab is parented under CharacterRoot at the local origin with a 5-degree
        // downward pitch. setPlayerObjectsPosition moves CharacterRoot, not the fairy itself.
        m_objCharacter = (GameObject)Instantiate(m_fairyTemplate.Prefab);
        m_objCharacter.transform.parent = m_objCharacterRoot.transform;
		m_objCharacter.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
		m_objCharacter.transform.localEulerAngles = new Vector3(-5.0f, 0.0f, 0.0f);


        // The shield prefab is loaded from Spells/{fairy name}/Shield and hangs 1.125 units above
        // the fairy. It stays hidden until turnOnShield.
        m_objShield = (GameObject)Instantiate(Resources.Load<GameObject>("Spells/" + m_fairyTemplate.Name + "/Shield"));
        m_objShield.transform.parent = m_objCharacter.transform;
        m_objShield.transform.localPosition = new Vector3(0.0f, 1.125f, 0.0f);
        
		m_objShield.SetActive(false);

        m_charAnimator = m_objCharacter.GetComponentInChildren<Animator>();

        m_PlayerSFX = m_objCharacterRoot.GetComponent<AudioSource>();
        m_PlayerSpeech = m_objCharacter.AddComponent<AudioSource>();
        m_PlayerSpeech.playOnAwake = false;

        m_lblGems = GameObject.Find("GameController/UI Root/HUD/imgGemsBack/lblGems").GetComponent<UILabel>();
		m_objImgGemsBack = GameObject.Find("GameController/UI Root/HUD/imgGemsBack");
		// The pause button's screen rectangle is taken while the gem panel is still active, one
		// line before the panel is hidden.
		m_pauseBtnMask = getSpriteScreenCoords(GameObject.Find("GameController/UI Root/HUD/imgGemsBack/btnPause").GetComponent<UISprite>());
		m_objImgGemsBack.SetActive(false);

        m_objShopPanel = GameObject.Find("GameController/UI Root/ShopPanel");
        m_objShopPanel.SetActive(false);

        m_objSeabed = GameObject.Find("Seabed");

        m_SpellTemplatesMan = new SpellTemplatesManager();

        for (int i = 0; i < 3; i++)
        {
            m_imgLives[i] = GameObject.Find("GameController/UI Root/HUD/imgLifeBack/imgLife"+i).GetComponent<UISprite>();
            m_imgPauseLives[i] = GameObject.Find("GameController/UI Root/Pause Menu/imgLifeBack/imgLife" + i).GetComponent<UISprite>();
            // Life icon sprites are named after the fairy, for example {name}HPFullHD0 to
            // HPFullHD2.
            m_imgLives[i].spriteName = m_fairyTemplate.Name+"HPFullHD" + i;
            m_imgPauseLives[i].spriteName = m_fairyTemplate.Name + "HPFullHD" + i;

            m_imgStar[i] = GameObject.Find("GameController/UI Root/Pause Menu/imgChallengeBackground/imgStarsBackground/imgStar" + i).GetComponent<UISprite>();
            m_lblStar[i]=GameObject.Find("GameController/UI Root/Pause Menu/imgChallengeBackground/imgStarsBackground/lblStar"+i+"Container/lblStar"+i).GetComponent<UILabel>();
            // The font size is a quarter of the label height so that the four lines from
            // paddedWrappedText fit. For example, height 200 gives 50, which is below 60, so the
            // outline effect is removed.
            m_lblStar[i].fontSize = m_lblStar[i].height / 4;

            if (m_lblStar[i].fontSize < 60)
            {
                m_lblStar[i].effectStyle = UILabel.Effect.None;
            }
        }

        m_imgSpriteIcon = GameObject.Find("GameController/UI Root/HUD/imgLifeBack/imgFairyIcon").GetComponent<UISprite>();
        m_imgPauseSpriteIcon = GameObject.Find("GameController/UI Root/Pause Menu/imgLifeBack/imgFairyIcon").GetComponent<UISprite>();
        m_imgSpriteIcon.spriteName = m_fairyTemplate.Name+"IconHD";
        m_imgPauseSpriteIcon.spriteName = m_fairyTemplate.Name+"IconHD";

        m_objBtnAddLife = GameObject.Find("GameController/UI Root/Pause Menu/imgLifeBack/btnAddLife");

        m_objClockRoot = GameObject.Find("GameController/UI Root/HUD/imgClock");
        m_lblClock = GameObject.Find("GameController/UI Root/HUD/imgClock/lblClock").GetComponent<UILabel>();

        for (int i = 0; i < NUM_SPELL_ICONS; i++)
        {
            // Spell buttons and labels are found by 1-based names. The cost shown comes from the
            // current level index and is fixed for the session. checkSpellStock runs with
            // m_tempSpells still all zero.
            m_btnSpells[i] = GameObject.Find("GameController/UI Root/HUD/btnSpell" + (i + 1)).GetComponent<UIButton>();
            m_lblNumSpells[i] = GameObject.Find("GameController/UI Root/HUD/btnSpell" + (i + 1) + "/lblNumSpells" + (i + 1)).GetComponent<UILabel>();
            m_lblSpellCost[i]=GameObject.Find(string.Format("GameController/UI Root/Pause Menu/imgSpell{0}/btnAddSpell{0}/imgSpellCost{0}/lblSpellCost{0}",i+1)).GetComponent<UILabel>();
            m_lblSpellCost[i].text = Common.getSpellCost(m_currentLevelIndex).ToString();
            m_lblNumPausedSpells[i] = GameObject.Find("GameController/UI Root/Pause Menu/imgSpell" + (i + 1) + "/lblNumSpells" + (i + 1)).GetComponent<UILabel>();
            checkSpellStock(i);
            
        }

        m_BossSpell = GameObject.Find("GameController/UI Root/HUD/BossSpell");
        m_imgSpell4Sprite = m_BossSpell.GetComponent<UISprite>();

        m_objBossHealthRoot = GameObject.Find("GameController/UI Root/HUD/bossHealth");

        m_objPauseRoot = GameObject.Find("GameController/UI Root/Pause Menu");
        m_pnlPause=m_objPauseRoot.GetComponent<UIPanel>();
        m_objBossPausedRoot = GameObject.Find("GameController/UI Root/pnlBossPause");
        m_retryBossBattlePopup = GameObject.Find("GameController/UI Root/RetryBossBattlePopup");
        m_objReviveRoot = GameObject.Find("GameController/UI Root/pnlRevive");
        m_objReviveQuestion = GameObject.Find("GameController/UI Root/pnlRevive/imgBackground");
        m_objReviveConfirm = GameObject.Find("GameController/UI Root/pnlRevive/ConfirmationPopup");
        m_objHudRoot = GameObject.Find("GameController/UI Root/HUD");
        m_objBtnBack = GameObject.Find("GameController/UI Root/Pause Menu/imgRewardPanel/btnBack");
        m_objBtnBackRight = GameObject.Find("GameController/UI Root/Pause Menu/imgRewardPanel/btnBackRight");
        m_objBtnContinue = GameObject.Find("GameController/UI Root/Pause Menu/imgRewardPanel/btnContinue");
        m_objBtnPlay = GameObject.Find("GameController/UI Root/Pause Menu/imgRewardPanel/btnPlay");
        m_objBtnRestart = GameObject.Find("GameController/UI Root/Pause Menu/imgRewardPanel/btnRestart");
        m_objBtnRestartLarge = GameObject.Find("GameController/UI Root/Pause Menu/imgRewardPanel/btnRestartLarge");
        m_objBtnContinueMap = GameObject.Find("GameController/UI Root/Pause Menu/imgRewardPanel/btnContinueMap");
        m_objBtnMainMenu = GameObject.Find("GameController/UI Root/Pause Menu/imgRewardPanel/btnMainMenu");
        m_objBtnMainMenuLeft = GameObject.Find("GameController/UI Root/Pause Menu/imgRewardPanel/btnMainMenuLeft");
        m_objGemsSummaryRoot = GameObject.Find("GameController/UI Root/Pause Menu/imgRewardPanel/imgGemNew");
        m_objTimerSummaryRoot = GameObject.Find("GameController/UI Root/Pause Menu/imgClock");

        m_lblReviveCost = GameObject.Find("GameController/UI Root/pnlRevive/imgBackground/lblReviveCost").GetComponent<UILabel>();

        m_tutorialManager = GameObject.Find("GameController/UI Root/TutorialManager").GetComponent<TutorialManager>();

        m_imgRewardPanel = GameObject.Find("GameController/UI Root/Pause Menu/imgRewardPanel").GetComponent<UISprite>();
        m_hudRoot = GameObject.Find("GameController/UI Root/HUD");

        // For example, with section length L, START_OFFSET S and speed V, the approach takes (L -
        // S) / V seconds. The countdown's movement phase lasts exactly that long.
        m_timeTakenToReachRaceStart = (Common.SectionTemplatesManager.getTemplate(3).m_length - Common.START_OFFSET) / Common.DEFAULT_RUN_SPEED;

        resetStartPoint();
        // Aims the start flythrough at the start position just created. ChallengeScreen repeats
        // this after each reset.
        m_pregameFlythrough.setLookAt(new Vector3(0.0f, m_playerCoursePosition.GridOffset.y, Common.START_OFFSET));
    }

	/// <summary>
    /// This function gets the current onscreen position of the Pause button and squares it off
    /// </summary>
    /// <returns>a Bounds object of the pause button's max and min screen coordinates (but not its z-depth)</returns>
    private static Bounds getSpriteScreenCoords(UISprite sprite)
    {
		// Corners 0 and 2 are opposite corners, so their midpoint is the centre, which the anchor
		// camera converts to pixels.
		Vector3 center = (sprite.worldCorners[2]+sprite.worldCorners[0])/2.0f;
		Vector3 pos = sprite.anchorCamera.WorldToScreenPoint(center);
		Vector3 spriteSize = (sprite.worldCorners[2]-sprite.worldCorners[0])/2.0f;
		
		// Half the world extent times Screen.height gives the full pixel size when the UI camera
		// spans two world units vertically, as an orthographic size of 1 does. The z size is zero,
		// so only x and y matter in Contains.
		Vector3 size = new Vector3(Screen.height*spriteSize.x, Screen.height*spriteSize.y, 0.0f);
		return new Bounds(pos, size);
		
	}
	
    /// <summary>
    /// Reads level_map from a valid patch or from Resources. Lines containing '#' are skipped, and
    /// every other line counts as one position. The first line whose leading comma field parses to
    /// m_levelNo gives the label and index.
    /// </summary>
    void getLevelLabel()
    {
        string contents;
        //open patch file
        if (Patcher.IsPatched && Patcher.IsPatchValid)
        {
            MemoryStream memStream = Patcher.getPatchedFileStream("level_map.txt");
            byte[] bytes = memStream.ToArray();
            contents = System.Text.Encoding.UTF8.GetString(bytes);
        }
        else
        {
            TextAsset levelAsset = Resources.Load<TextAsset>("levels/level_map");
            StringReader reader = new StringReader(levelAsset.text);
            contents = reader.ReadToEnd();
        }

        // The fallback label "(n)" and index 0 stay when the number is not in the map. Index 0
        // also feeds getSpellCost, getReviveCost and HighestLevelIndex.
        m_levelLabel = "(" + m_levelNo + ")";
        m_currentLevelIndex=0;
        string[] lines = contents.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        int number=1;
        for (int i=0;i<lines.Length;i++)
        {
            if (lines[i].Contains("#"))
            {
                continue;
            }
            string[] parts = lines[i].Split(',');
            int val;
            // For example, lines "#x", "101,a", "abc", "102,b" with level 102 give number 3. The
            // unparsable "abc" line still counts, while the comment and empty lines do not.
            if (int.TryParse(parts[0], out val) && val == m_levelNo)
            {
                m_levelLabel = number.ToString();
                m_currentLevelIndex = number;
                break;
            }
            number++;
        }
    }

    void setGameCameras()
    {
        // Checked in priority order: countdown or challenge screen, then post-game or finished
        // tally, then an active boss battle not fading out, else the in-game mount. The camera is
        // zeroed locally, so it takes the mount's pose exactly.
        if (m_preGameTimer > 0 || m_gameMode==GameMode.ChallengeScreen)
        {
            m_camera.transform.parent = m_cameraMountingStart.transform;
        }
        else if (m_postGame || (m_gameMode == GameMode.Tally && m_levelFinished))
        {
            m_camera.transform.parent = m_cameraMountingEnd.transform;
        }
        else if(m_inBossBattle && !m_bossBattle.ExitFade)
        {
            m_camera.transform.parent = m_cameraMountBoss.transform;
        }
        else
        {
            m_camera.transform.parent = m_cameraMountingGame.transform;
        }
        m_camera.transform.localEulerAngles = Vector3.zero;
        m_camera.transform.localPosition = Vector3.zero;
    }

    void updateGame()
    {
        // Accumulates across all modes, including pause and tally, for time values that must keep
        // moving.
        m_nonPausingGameTime += Time.deltaTime;

        switch (m_gameMode)
        {
            case GameMode.Normal:
                // Position stops updating during the celebration. Input also waits for the
                // countdown to end and is refused once post-game begins.
                if (m_level.Paths.Count > 0 && m_postGameCelebrationTimer == 0.0f)
                {
                    if (m_preGameTimer == 0.0f && m_postGameCelebrationTimer == 0.0f && !m_postGame)
                    {
                        updateInput();
                    }
                    updatePlayerPosition();
                }

                // All timers here are clamped to exactly 0, because other code tests them with ==
                // 0 or > 0 as on or off flags.
                if (m_timeFreezeTimer > 0.0f)
                {
                    m_timeFreezeTimer -= Time.deltaTime;
                    if (m_timeFreezeTimer < 0.0f)
                    {
                        m_timeFreezeTimer = 0.0f;
                    }
                }

                if (m_preGameTimer > 0)
                {
                    m_preGameTimer -= Time.deltaTime;
                    if (m_preGameTimer < 0.0f)
                    {
                        m_preGameTimer = 0.0f;
                    }
                    // updatePreGame also runs on the frame the timer hits zero, which is when it
                    // swaps to the game camera and shows the character.
                    updatePreGame();
                }

                if (m_invertControlsTimer > 0.0f)
                {
                    m_invertControlsTimer -= Time.deltaTime;
                    if (m_invertControlsTimer < 0.0f)
                    {
                        m_invertControlsTimer = 0.0f;
                    }
                }

                if (m_postGameCelebrationTimer > 0.0f)
                {
                    m_postGameCelebrationTimer -= Time.deltaTime;
                    if (m_postGameCelebrationTimer < 0.0f)
                    {
                        m_postGameCelebrationTimer = 0.0f;
                        // When the celebration ends, the camera moves to the end mount and
                        // updatePlayerPosition carries the character on toward the portal.
                        m_postGame = true;
                        setGameCameras();
                    }
                }

                // The game clock only runs during real play, so freeze pickups, tutorials and boss
                // fights do not count against FinishInTime.
                if (m_timeFreezeTimer == 0.0 && m_preGameTimer == 0.0f && !m_postGame && m_postGameCelebrationTimer==0.0f&& !m_tutorialManager.m_gameStopped&&!m_inBossBattle)
                {
                    m_gameTime += Time.deltaTime;
                    if (m_timedLevel)
                    {
                        // For example, 125.7 seconds floors to 125, giving "2:" plus 125 % 60 = 5
                        // padded to "05", so 2:05.
                        int secs = Mathf.FloorToInt(m_gameTime);
                        m_lblClock.text = Mathf.Floor(secs / 60).ToString("F0") + ":" + (secs % 60).ToString("F0").PadLeft(2, '0');
                    }
                }

                if(m_inBossBattle)
                {
                    updateBossBattle();
                }

                if (m_speedUpTimer > 0.0f)
                {
                    m_speedUpTimer -= Time.deltaTime;
                    if (m_speedUpTimer < 0.0f)
                    {
                        m_speedUpTimer = 0.0f;
                        // Clearing the amount with the timer keeps a stale boost from leaking into
                        // a later speed choice.
                        m_speedUpAmount = 0.0f;
                    }
                }

                if (m_collisionRecoveryTimer > 0.0f)
                {
                    m_collisionRecoveryTimer -= Time.deltaTime;
                    if (m_collisionRecoveryTimer < 0.0f)
                    {
                        m_collisionRecoveryTimer = 0.0f;
                    }
                }

                if (m_postGame && !m_levelFinished)
                {
                    // Between the end of the celebration and reaching the portal, the end mount
                    // keeps turning toward the character's look-at point.
                    m_cameraMountingEnd.transform.LookAt(m_endGameLookatTarget.transform);
                }

                break;
            case GameMode.Tally:
                // Each queued star lights after 0.5 seconds with "Star Awarded n", where n counts
                // reveals in this tally. The second star revealed therefore plays sound 2.
                if (m_starReveals.Count > 0)
                {
                    m_starRevealTimer -= Time.deltaTime;
                    if (m_starRevealTimer < 0)
                    {

                        int index=m_starReveals.Dequeue();
                       
                        m_imgStar[index].enabled = true;
                        m_starRevealCount++;
                        if (AudioManager.SFXOn)
                        {
                            m_tallySFX.clip = Resources.Load<AudioClip>("SoundFX/General/Star Awarded " + m_starRevealCount);
                            m_tallySFX.Play();
                        }
                        if (m_starReveals.Count > 0)
                        {
                            m_starRevealTimer = 0.5f;
                        }
                    }
                }
                break;
            case GameMode.Reviving:
                //update level for boss
                updateLevel();

                // The dying phase: once the timer drops to PAUSING_TIME the HUD hides and either
                // the boss retry popup or the revive question shows, and the timer is clamped to
                // zero.
                if (m_reviveTimer > 0.0f)
                {
                    m_reviveTimer -= Time.deltaTime;
                    if (m_reviveTimer <= PAUSING_TIME)
                    {
                        if (m_reviveTimer < 0.0f)
                        {
                            m_reviveTimer = 0.0f;
                        }
                        m_objHudRoot.SetActive(false);
                        if (m_bossInLevel)
                        {
                            m_retryBossBattlePopup.SetActive(true);

                            // With no tokens left the retry button is disabled, so the only way
                            // out is leaving the boss level.
                            if (SavedGameState.BossTokens <= 0)
                            {
                                UIButton btnBossOK = GameObject.Find("GameController/UI Root/RetryBossBattlePopup/pnlEnterBossBattlePopup/imgBackground/btnBossOK").GetComponent<UIButton>();
                                btnBossOK.enabled = false;
                                btnBossOK.SetState(UIButtonColor.State.Disabled, true);
                            }
                        }
                        else
                        {
                            m_objReviveRoot.SetActive(true);
                            m_objReviveQuestion.SetActive(true);
                            m_objReviveConfirm.SetActive(false);
                        }
                    }
                }
                else if (m_reviveTimer < 0.0f)
                {
                    m_reviveTimer += Time.deltaTime;

                    if (m_reviveTimer > 0.0f)
                    {
                        m_reviveTimer = 0.0f;
                        m_objHudRoot.SetActive(true);
                        if (m_inBossBattle)
                        {
                            m_bossBattle.ClearSpells();
                        }
                        ChangeMode(GameMode.Normal);
                    }
                }
                // The boss battle keeps updating while the player is dying or reviving.
                if (m_inBossBattle)
                {
                    m_bossBattle.update(m_playerCoursePosition);
                }
                break;
        }

        // Spells update in every mode, in reverse, so RemoveAt does not skip the next entry. A
        // spell is dropped when its update returns false.
        for (int i = m_spells.Count - 1; i >= 0; i--)
        {
            if (!m_spells[i].update(m_playerCoursePosition, m_level))
            {
                m_spells.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// At zero the camera switches to the game mount and the character is shown. Until then the
    /// flythrough is restarted with the remaining countdown as its duration, so it ends with the
    /// countdown, or resumed if pause had stopped it.
    /// </summary>
    void updatePreGame()
    {
        if (m_preGameTimer == 0)
        {
            setGameCameras();
            m_objCharacterRoot.SetActive(true);
            resetAnimation();
        }
        else
        {
            if (!m_pregameFlythrough.Playing)
            {
                Common.logDebug("restarting flythrough");
                m_pregameFlythrough.SecondsForFullPath = m_preGameTimer;
                m_pregameFlythrough.restart();
            }
            else if (m_pregameFlythrough.Paused)
            {
                m_pregameFlythrough.Paused = false;
            }
        }
    }

    /// <summary>
    /// Adds a column step, mirrored while in a boss battle or under Maelstrom, then clamps to 0 to
    /// 2. The || negates only once, so both at once still mirror. For example, column 2 plus 1
    /// gives 3, clamped to 2.
    /// </summary>
    void updateXSlot(int offset)
    {
        if (m_inBossBattle || m_invertControlsTimer>0)
        {
            offset = -offset;
        }
        m_desiredCharXSlot += offset;
        if (m_desiredCharXSlot < 0)
        {
            m_desiredCharXSlot = 0;
        }
        if (m_desiredCharXSlot > 2)
        {
            m_desiredCharXSlot = 2;
        }
    }

    /// <summary>
    /// Adds a row step, reversed only by Maelstrom, then clamps to 0 to 2. Row 0 is the top row, so
    /// upward moves pass -1.
    /// </summary>
    void updateYSlot(int offset)
    {
        if (m_invertControlsTimer > 0)
        {
            offset = -offset;
        }
        m_desiredCharYSlot += offset;
        if (m_desiredCharYSlot < 0)
        {
            m_desiredCharYSlot = 0;
        }
        if (m_desiredCharYSlot > 2)
        {
            m_desiredCharYSlot = 2;
        }
    }

    /// <summary>
    /// Tutorial lock codes read here: -2 ignores all input, -1 allows everything, 0 to 7 allow one
    /// direction, -3 allows only left and right, -4 waits for a tap, and -8 stops boss casting.
    /// </summary>
    void updateInput()
    {
       
        if (m_tutorialManager.m_controlLocked == -2 || m_postGame || m_postGameCelebrationTimer > 0.0f)
        {
            return;
        }

        if(m_inBossBattle)
        {
           if (m_imgSpell4Sprite != null)
            {
                // Mirrors the boss spell charge into the button's fill so the player sees when a
                // cast is ready.
                m_imgSpell4Sprite.fillAmount = m_bossBattle.SpellCharge;
            }
        }

        // During the boss counter phase a press casts at the pointer, unless it lands on the pause
        // button or the charge is below 1.
        if (m_inBossBattle && m_bossBattle.CounterPhase && m_tutorialManager.m_controlLocked != -8)
        {
            if (m_imgSpell4Sprite != null)
            {
                m_imgSpell4Sprite.fillAmount = m_bossBattle.SpellCharge;
            }
            if (Input.GetMouseButtonDown(0))
            {
                Vector2 touchPos;
                if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    touchPos = Input.GetTouch(0).position;
                }
                else
                {
                    touchPos = Input.mousePosition;
                }

                if (!m_pauseBtnMask.Contains(touchPos))
                {
                    if (m_bossBattle.SpellCharge >= 1.0f)
                    {
                        m_bossBattle.castSpell(touchPos);
                    }
                    else
                    {
                        Common.logDebug("m_bossBattle.SpellCharge<1 : m_bossBattle.SpellCharge=" + m_bossBattle.SpellCharge);
                    }
                }
            }
        }
        else if (m_tutorialManager.m_controlLocked == -4)
        {
            // The tap tutorial accepts Space, a mouse release, or a finger lifted after a touch
            // was seen in an earlier frame.
            if (Input.GetKey(KeyCode.Space) || ((Input.touchCount == 0 && m_touchButton) || Input.GetMouseButtonUp(0)))
            {
                m_tutorialManager.pressedButton("Tap");
                m_touchButton = false;
            }
            if (Input.touchCount > 0)
            {
				m_touchButton = true;
            }
        }
        else
        {
            // val is the animation direction, numbered clockwise from up 0 to up-left 7. Keys and
            // swipes share this numbering, and it stays -1 when nothing moved.
            int val = -1;

            if (Input.GetKeyDown("q"))
            {
                if (m_tutorialManager.m_controlLocked == 7 || m_tutorialManager.m_controlLocked ==-1)
                {
                    updateXSlot(-1);
                    updateYSlot(-1);
                    val = 7;
                    m_tutorialManager.pressedButton("SwipeUpLeft");
                }
            }
            if (Input.GetKeyDown("w"))
            {
                if (m_tutorialManager.m_controlLocked == 0||m_tutorialManager.m_controlLocked ==-1)
                {
                    updateYSlot(-1);
                    val = 0;
                    m_tutorialManager.pressedButton("SwipeUp");
                }
            }
            if (Input.GetKeyDown("e"))
            {
                if (m_tutorialManager.m_controlLocked == 1 || m_tutorialManager.m_controlLocked ==-1)
                {
                    updateXSlot(1);
                    updateYSlot(-1);
                    val = 1;
                    m_tutorialManager.pressedButton("SwipeUpRight");
                }
            }
            if (Input.GetKeyDown("a"))
            {
                if (m_tutorialManager.m_controlLocked == 6||m_tutorialManager.m_controlLocked ==-1 || m_tutorialManager.m_controlLocked==-3)
                {
                    updateXSlot(-1);
                    val = 6;
                    m_tutorialManager.pressedButton("SwipeLeft");
                }
            }
            if (Input.GetKeyDown("d"))
            {
                if (m_tutorialManager.m_controlLocked == 2||m_tutorialManager.m_controlLocked ==-1 || m_tutorialManager.m_controlLocked == -3)
                {
                    updateXSlot(1);
                    val = 2;
                    m_tutorialManager.pressedButton("SwipeRight");
                }
            }
            if (Input.GetKeyDown("z"))
            {
                if (m_tutorialManager.m_controlLocked == 5 || m_tutorialManager.m_controlLocked ==-1)
                {
                    updateXSlot(-1);
                    updateYSlot(1);
                    val = 5;
                    m_tutorialManager.pressedButton("SwipeDownLeft");
                }
            }
            if (Input.GetKeyDown("x"))
            {
                if (m_tutorialManager.m_controlLocked == 4||m_tutorialManager.m_controlLocked ==-1)
                {
                    updateYSlot(1);
                    val = 4;
                    m_tutorialManager.pressedButton("SwipeDown");
                }
            }
            if (Input.GetKeyDown("c"))
            {
                if (m_tutorialManager.m_controlLocked == 3 || m_tutorialManager.m_controlLocked ==-1)
                {
                    updateXSlot(1);
                    updateYSlot(1);
                    val = 3;
                    m_tutorialManager.pressedButton("SwipeDownRight");
                }
            }

            // Number keys 1 to 3 cast the three spells and Escape quits the application.
            if (Input.GetKeyDown("1"))
            {
                spell1Pressed();
            }
            else if (Input.GetKeyDown("2"))
            {
                spell2Pressed();
            }
            else if (Input.GetKeyDown("3"))
            {
                spell3Pressed();
            }
            else if (Input.GetKeyDown(KeyCode.Escape))
            {
                Application.Quit();
            }

            // Starts from the last known position, so frames with no contact keep measuring
            // against where the pointer last was.
            Vector2 currentTouch = m_lastTouchPos;
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
            {
                if (Input.touchCount > 0)
                {
                    currentTouch = Input.GetTouch(0).position;
                    m_lastTouchPos = currentTouch;
                }
            }
            else
            {
                if (Input.GetMouseButton(0))
                {
                    currentTouch = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
                    m_lastTouchPos = currentTouch;
                }
            }

            if (Input.GetMouseButtonDown(0))
            {
                m_touchDownPos = currentTouch;
                m_touchDown = true;
            }

            // The vector points from the current position back to the press point, which is
            // opposite to the swipe.
            Vector2 vec = m_touchDownPos - m_lastTouchPos;

            if (m_touchDown)
            {
                // A swipe fires on release or as soon as the drag passes one twelfth of the screen
                // height, for example 90 pixels on a 1080-pixel screen. A shorter release only
                // disarms.
                if (Input.GetMouseButtonUp(0) || vec.magnitude > (Screen.height / 12))
                {
                    if (vec.magnitude > (Screen.height / 12))
                    {
                        // Atan2(x, y) gives a bearing clockwise from up. Adding 180 reverses the
                        // vector back to the swipe, and 22.5 centres the 45-degree sectors. For
                        // example, a right swipe gives vec (-d, 0), so -90 + 202.5 = 112.5, and
                        // 112.5 / 45 floors to 2.
                        float angle = (Mathf.Atan2(vec.x, vec.y) * 180.0f / Mathf.PI + 180.0f + 22.5f) % 360.0f;
                        int directionNo = (int)Mathf.Floor(angle / 45.0f);

                        // Free control accepts any direction and a single-direction lock accepts
                        // only its own. The -3 lock below accepts only right (2) and left (6), and
                        // sets no animation direction.
                        if (m_tutorialManager.m_controlLocked == -1 || m_tutorialManager.m_controlLocked == directionNo)
                        {

                            switch (directionNo)
                            {
                                case 0:
                                    updateYSlot(-1);
                                    m_tutorialManager.pressedButton("SwipeUp");
                                    break;

                                case 1:
                                    updateYSlot(-1);
                                    updateXSlot(1);
                                    m_tutorialManager.pressedButton("SwipeUpRight");
                                    break;

                                case 2:
                                    updateXSlot(1);
                                    m_tutorialManager.pressedButton("SwipeRight");
                                    break;

                                case 3:
                                    updateYSlot(1);
                                    updateXSlot(1);
                                    m_tutorialManager.pressedButton("SwipeDownRight");
                                    break;
                                case 4:
                                    updateYSlot(1);
                                    m_tutorialManager.pressedButton("SwipeDown");
                                    break;
                                case 5:
                                    updateYSlot(1);
                                    updateXSlot(-1);
                                    m_tutorialManager.pressedButton("SwipeDownLeft");
                                    break;
                                case 6:
                                    updateXSlot(-1);
                                    m_tutorialManager.pressedButton("SwipeLeft");
                                    break;
                                case 7:
                                    updateYSlot(-1);
                                    updateXSlot(-1);
                                    m_tutorialManager.pressedButton("SwipeUpLeft");
                                    break;

                            }
                            val = directionNo;
                        }
                        else if (m_tutorialManager.m_controlLocked == -3)
                        {
                            switch (directionNo)
                            {
                                case 2:
                                    updateXSlot(1);
                                    m_tutorialManager.pressedButton("SwipeRight");
                                    break;
                                case 6:
                                    updateXSlot(-1);
                                    m_tutorialManager.pressedButton("SwipeLeft");
                                    break;

                            }
                        }
                    }
                    // Disarms after either outcome, so one press yields at most one slot change.
                    m_touchDown = false;
                }

            }
            if (val != -1)
            {
                if (m_inBossBattle)
                {
                    // Boss battles mirror the direction across the vertical axis, for example 2
                    // becomes 6 and 0 stays 0. Maelstrom then rotates it by half a turn, for
                    // example 2 becomes 6. With both, 2 ends back at 2.
                    val = (8 - val) % 8;
                }
                if (m_invertControlsTimer > 0)
                {
                    val = (4 + val) % 8;
                }

                m_charAnimator.SetInteger("Direction", val);
            }
        }
    }

    void updatePlayerPosition()
    {
        // Speed is picked by priority: collision slow, then boost, then standing still for the
        // celebration, early countdown or tutorial stop, then boss phases. Otherwise the default
        // run speed applies.
        float newSpeed = Common.DEFAULT_RUN_SPEED;
        if (m_collisionRecoveryTimer > 0.0f)
        {
            newSpeed = COLLISION_SPEED;
        }
        else if (m_speedUpTimer > 0.0f)
        {
            newSpeed = m_speedUpAmount;
        }
        else if (m_postGameCelebrationTimer > 0.0f || m_preGameTimer > m_timeTakenToReachRaceStart|| m_tutorialManager.m_gameStopped)
        {
            newSpeed = 0.0f;
        }
        else if(m_inBossBattle)
        {
            // In a boss battle the player drifts at backstroke speed during counter phases, keeps
            // the default speed during attack phases, and stands still otherwise.
            if (m_bossBattle.CounterPhase || m_bossBattle.PrepareCounterPhase)
            {
                newSpeed = Common.BOSS_BACKSTROKE_SPEED;
            }
            else if (!m_bossBattle.PrepareAttackPhase && !m_bossBattle.BossAttackPhase)
            {
                newSpeed = 0.0f;
            }
        }

        m_playerCoursePosition.TotalProgress = m_playerCoursePosition.TotalProgress + Time.deltaTime * newSpeed;

        // The level advances the position's section and path and reports whether the player
        // reached the track's end or the portal.
        TrackPath.UpdateState state = m_level.updateCourseSection(m_playerCoursePosition);



        // Reaching the portal finishes the level. postGameUpdate then scores the run and switches
        // to Tally, or leaves for the map in boss levels.
        if (state == TrackPath.UpdateState.ReachedPortal)
        {
            m_levelFinished = true;
            m_tutorialManager.FinishedTutorials();
            postGameUpdate();
        }
        else if (state == TrackPath.UpdateState.Finished && !m_postGame && m_postGameCelebrationTimer == 0.0f)
        {
            // At the track's end a 2.7-second celebration starts. The portal's height is stored
            // for the final approach, and the end mount starts at the current camera spot.
            m_postGameCelebrationTimer = 2.7f;
            m_charAnimator.SetInteger("Direction", -1);
    	    m_charAnimator.SetTrigger("Celebrate");

            if (AudioManager.SFXOn)
            {
                m_PlayerSpeech.clip = Resources.Load<AudioClip>("SoundFX/" + m_fairyTemplate.Name + "/" + m_fairyTemplate.Name + " Celebration");
                m_PlayerSpeech.Play();
            }
            
            GameObject portal = Common.Find(m_level.Paths[m_playerCoursePosition.CurrentPathID].Sections[m_playerCoursePosition.CurrentSectionID].m_gameObject, "Portal_InGame");
            

			m_endGamePortalPos = new Vector3(0.0f, portal.transform.localPosition.y, 0.0f);

    	    m_cameraMountingEnd.transform.position = m_camera.transform.position;
            // Returning early skips path switching and character placement on this frame.
            // updateGame then stops calling this method until the celebration ends.
            return;
        }
        


        // Only the root of the path the player is on stays active, which matters after
        // updateCourseSection moves to another path.
        for (int i = 0; i < m_level.Paths.Count; i++)
        {
            if (m_level.Paths[i].PathID != m_playerCoursePosition.CurrentPathID)
            {
                m_level.Paths[i].Root.SetActive(false);
            }
            else
            {
                m_level.Paths[i].Root.SetActive(true);
            }
        }

        updateLevel();
        setPlayerObjectsPosition();
    }

    /// <summary>
    /// Runs at the end of every run, on reaching the portal or declining a revive. Analytics and
    /// achievements read the counters first, then the mode changes, and finally the gems move into
    /// the wallet.
    /// </summary>
    void postGameUpdate()
    {
        sendAnalytics();
        if (SocialSyncManager.instance != null)
        {
            if(m_revived>0)
            {
                SocialSyncManager.instance.GiveAchievement(Achievement.Joke_Revive1);
                SocialSyncManager.instance.AddToAchievement(Achievement.Joke_Revive50, m_revived, 50);
            }
            if (m_revived > 2)
            {
                SocialSyncManager.instance.GiveAchievement(Achievement.Joke_Revive3);
            }
            if (m_usedSpells > 0)
            {
                SocialSyncManager.instance.AddToAchievement(Achievement.Spells_1, m_usedSpells, 1000);
            }
            if (m_BollabiesCollected > 0)
            {
                SocialSyncManager.instance.AddToAchievement(Achievement.Bollabie_1, m_BollabiesCollected, 500);
            }
            // Level 504 grants Tut_1 only when finished.
            if (m_levelNo == 504 && m_levelFinished)
            {
                SocialSyncManager.instance.GiveAchievement(Achievement.Tut_1);
            }
            if (m_killedByPiranha > 0)
            {
                SocialSyncManager.instance.AddToAchievement(Achievement.Joke_Fish, m_killedByPiranha, 25);
            }
            if (m_killedByJellyfish > 0)
            {
                SocialSyncManager.instance.AddToAchievement(Achievement.Joke_Jelly, m_killedByJellyfish, 25);
            }
            if (m_killedByMutant > 0)
            {
                SocialSyncManager.instance.AddToAchievement(Achievement.Joke_Mutant, m_killedByMutant, 25);
            }
            if (m_bossInLevel && m_killedBoss)
            {
                // The achievements read the boss level before it is incremented below; it counts
                // from 0, so the first win is at 0 and the tenth at 9.
                if (SavedGameState.BossLevel == 0)
                {
                    SocialSyncManager.instance.AddToAchievement(Achievement.Boss_1,1, 1);
                } 
                else if (SavedGameState.BossLevel == 9)
                {
                    SocialSyncManager.instance.AddToAchievement(Achievement.Boss_10, 1, 1);
                }
            }
        }

        // BossLevel only advances when the boss was killed, after the achievement and analytics
        // checks have read the old value.
        if(m_bossInLevel && m_killedBoss)
        {
            Common.logDebug("Increment Boss Battle");
            SavedGameState.BossLevel+=1;
        }
        
        if (!m_bossInLevel)
        {
            // Tally reads m_gemsCollected and the other counters, so this switch comes before the
            // gems are zeroed below. Boss levels load the map scene instead.
            ChangeMode(GameMode.Tally);
        }
        else
        {
            btnBackPressed();
        }

        // Whichever branch ran above, the run's gems are added to the saved currency and the
        // counter is cleared.
        SavedGameState.AddCurrency(m_gemsCollected,false);

        m_gemsCollected = 0;


    }

    /// <summary>
    /// Keeps a window of sections around the current one active and updates them. Normal play
    /// covers 1 behind to 2 ahead, or 1 in low detail. Boss battles cover 3 behind, or 2, to 1
    /// ahead and use the boss clock. The first target in the player's slot from the current section
    /// onward becomes the new target.
    /// </summary>
    void updateLevel()
    {
        InteractiveObject currentTarget = null;
        for (int i = 0; i < m_level.Paths[m_playerCoursePosition.CurrentPathID].Sections.Count; i++)
        {
            Section section = m_level.Paths[m_playerCoursePosition.CurrentPathID].Sections[i];
            int renderDistanceNegative = -1;
            int renderDistancePositive = m_highDetail?2:1;
            float time = m_gameTime;
            if (m_inBossBattle)
            {
                renderDistanceNegative = m_highDetail?-3:-2;
                renderDistancePositive = 1;
                time = m_bossBattle.BossGameTime;
            }
            // For example, at current section 4 in normal high detail, sections 3 to 6 are
            // considered and the rest are turned off.
            if (i - m_playerCoursePosition.CurrentSectionID < renderDistanceNegative || i - m_playerCoursePosition.CurrentSectionID > renderDistancePositive)
            {
                section.Active = false;
            }
            else if (m_inBossBattle || m_playerCoursePosition.TotalProgress < (section.SectionTemplate.m_length + section.SectionStart + 5.0f))
            {
                section.Active = true;
                section.update(m_playerCoursePosition.TotalProgress, time, m_nonPausingGameTime, Math.Abs(i-m_playerCoursePosition.CurrentSectionID),(!m_highDetail));
                if (currentTarget == null && i >= m_playerCoursePosition.CurrentSectionID)
                {
                    currentTarget = section.findTarget(m_playerCoursePosition.TotalProgress, m_desiredCharXSlot + m_desiredCharYSlot * 3);
                }
            }
            else
            {
                section.Active = false;
            }
        }

        // The flag is only cleared in the branch with a target, so with no target it stays set and
        // the check repeats each frame.
        if (currentTarget != m_currentTargetObject || m_spellTotalChanged)
        {
            m_currentTargetObject = currentTarget;
            if (m_currentTargetObject == null)
            {
                m_highlighterSpells[0].SetActive(false);
                m_highlighterSpells[1].SetActive(false);
                m_highlighterSpells[2].SetActive(false);
            }
            else
            {
                bool found = false;
                // Mutants light highlighter 0, jellyfish 1 and piranhas 2, and only while that
                // spell's combined stock is above zero. Any other target type clears all three.
                switch (m_currentTargetObject.InteractiveObjectTemplate.ObjectType)
                {
                    case IOTemplate.IOType.Mutant:
                        if (SavedGameState.SpellCount(0)+m_tempSpells[0]>0)
                        {
                            m_highlighterSpells[0].SetActive(true);
                            m_highlighterSpells[1].SetActive(false);
                            m_highlighterSpells[2].SetActive(false);
                            found = true;
                        }
                        break;
                    case IOTemplate.IOType.Jellyfish:
                        if (SavedGameState.SpellCount(1)+m_tempSpells[1]>0)
                        {

                            m_highlighterSpells[0].SetActive(false);
                            m_highlighterSpells[1].SetActive(true);
                            m_highlighterSpells[2].SetActive(false);
                            found = true;
                        }
                        break;
                    case IOTemplate.IOType.Piranha:
                        if (SavedGameState.SpellCount(2)+m_tempSpells[2]>0)
                        {
                            m_highlighterSpells[0].SetActive(false);
                            m_highlighterSpells[1].SetActive(false);
                            m_highlighterSpells[2].SetActive(true);
                            found = true;
                        }
                        break;
                }
                if (!found)
                {
                    m_highlighterSpells[0].SetActive(false);
                    m_highlighterSpells[1].SetActive(false);
                    m_highlighterSpells[2].SetActive(false);
                }
                m_spellTotalChanged = false;
            }
        }



    }

    void setPlayerObjectsPosition()
    {
        // The plane follows the course curve, and the character is then offset within it by
        // GridOffset.
        m_objCharacterPlane.transform.localPosition = m_playerCoursePosition.PlanePosition;
        m_objCharacterPlane.transform.localEulerAngles = new Vector3(0, m_playerCoursePosition.PlaneAngle, 0);


        // Column 0, 1 or 2 maps to -XSEPARATION, 0 or +XSEPARATION. Row 0, 1 or 2 maps to 2, 1 or
        // 0 times YSEPARATION, so row 0 is the highest.
        float newcharxpos = (m_desiredCharXSlot - 1) * Common.XSEPARATION;
        float newcharypos = (3 - m_desiredCharYSlot - 1) * Common.YSEPARATION;

        if (m_postGame)
        {
            newcharypos = m_endGamePortalPos.y;
        }

        float diffX = newcharxpos - m_playerCoursePosition.GridOffset.x;
        float diffY = newcharypos - m_playerCoursePosition.GridOffset.y;
        float rate = 0;

        // The step per frame depends on phase: 1.683 units per second toward the portal after the
        // celebration, 20 during play and the last 0.4 seconds of countdown, and 4.1 during the
        // approach. Before the approach the character is hidden and does not move.
        if (m_postGame)
        {
            rate = Time.deltaTime * 1.683f;
        }
        else if (m_preGameTimer < 0.4f)
        {
            //control recovery
            rate = Time.deltaTime * 20.0f;
			if(diffY!=0.0f)
			{
				Common.logDebug("panic correction");
			}
        }
        else if (m_preGameTimer <= m_timeTakenToReachRaceStart + 0.1f && !m_playedEntryParticles)
        {
            // On the single frame the particles start, the rate stays 0, so the character does not
            // move that frame.
            m_playedEntryParticles = true;
            GameObject.Find("Portal_EntryParticles").GetComponent<ParticleSystem>().Play();
        }
        else if (m_preGameTimer <= m_timeTakenToReachRaceStart)
        {
            rate = Time.deltaTime * 4.1f;

            if (!m_objCharacterRoot.activeSelf)
            {
                m_objCharacterRoot.SetActive(true);
                resetAnimation();
            }
        }
        else
        {
            m_objCharacterRoot.SetActive(false);
        }

        // Each axis is clamped on its own, so a diagonal move travels at the full rate on both
        // axes. At 60 frames per second during play that is about 0.33 units per axis per frame.
        if (diffX > rate)
        {
            diffX = rate;
        }
        if (diffX < -rate)
        {
            diffX = -rate;
        }
        if (diffY > rate)
        {
            diffY = rate;
        }
        if (diffY < -rate)
        {
            diffY = -rate;
        }

        // Once settled in play, the steering animation returns to straight ahead.
        if (diffX == 0 && diffY == 0 && m_preGameTimer == 0.0f && m_postGameCelebrationTimer == 0.0f && m_objCharacterRoot.activeInHierarchy)
        {
            //Reset controls to straight ahead when the player has straightended.
            m_charAnimator.SetInteger("Direction", -1);
        }

        m_playerCoursePosition.GridOffset = m_playerCoursePosition.GridOffset + new Vector3(diffX, diffY, 0.0f);

        m_objCharacterRoot.transform.localPosition = m_playerCoursePosition.GridOffset;
    }

    /// <summary>
    /// Only fires Reset when layer 0 is not already in Swim, so a character already swimming is not
    /// restarted.
    /// </summary>
    void resetAnimation()
    {
        if(!m_charAnimator.GetCurrentAnimatorStateInfo(0).IsName("Swim"))
        {
		    m_charAnimator.SetTrigger("Reset");
        }
    }

   /// <summary>
   /// gameObj is the object whose trigger fired and other is what it touched. Collisions of the
   /// character root are handled as pickups or damage, and any other object is matched against
   /// active spells. The owning object is normally the collider's parent, but trident colliders sit
   /// one level deeper and eel body colliders five.
   /// </summary>
   internal void FoundCollision(GameObject gameObj, Collider other)
    {
        GameObject go = other.transform.parent.gameObject;
        if (go.name.StartsWith("Trident"))
        {
            go = go.transform.parent.gameObject;
        }
        else if (go.name == "bn_EelBody02")
        {
            go = go.transform.parent.parent.parent.parent.parent.gameObject;
        }

        if (gameObj == m_objCharacterRoot)
        {
            if (go.name.StartsWith("IO Slot"))
            {
                // The slot number follows the 7-character "IO Slot" and one more character. The
                // slice and the path,section pair come from parent and grandparent names after 6
                // and 8 characters. Names outside this pattern make int.Parse throw.
                int slotInObj = int.Parse(go.name.Substring(8));
                GameObject parent = go.transform.parent.gameObject;
                int sliceNo = int.Parse(parent.name.Substring(6));
                GameObject grandParent = parent.transform.parent.gameObject;
                String[] segmentNos = (grandParent.name.Substring(8)).Split(',');
                int pathNo = int.Parse(segmentNos[0]);
                int sectionNo = int.Parse(segmentNos[1]);
                Slice slice = m_level.Paths[pathNo].Sections[sectionNo].Slices[sliceNo];

                InteractiveObject obj = slice.InteractiveObjects[slotInObj];
                if (obj != null && obj.InteractiveObjectTemplate != null)
                {
                    switch (obj.InteractiveObjectTemplate.ObjectType)
                    {
                        case IOTemplate.IOType.Gem:
                            // A gem adds one to the run total and sends a copy flying to the gem
                            // counter near the top-left.
                            m_gemsCollected++;
                            m_lblGems.text = m_gemsCollected.ToString();

                            GameObject cons = slice.consume(m_gameTime, slotInObj);
                            createMoveableObject(cons.transform.position, obj.InteractiveObjectTemplate.GameObjectMaster, new Vector3(0.1f, 0.09f, 0.0f), 0.8f, 0.1f);
                            break;
                        case IOTemplate.IOType.Rock:
                            // A shield absorbs the hit. Either way the obstacle's Collide runs,
                            // using the non-pausing clock.
                            if (m_shieldStrength > 0)
                            {
                                damageShield();
                            }
                            else
                            {
                                Common.logDebug("hit rock");
                                playerHit();
                            }
                            slice.Collide(m_nonPausingGameTime, slotInObj);
                            break;
                        case IOTemplate.IOType.Trident:
                            if (m_shieldStrength > 0)
                            {
                                damageShield();
                            }
                            else
                            {
                                Common.logDebug("hit trident");
                                playerHit();
                            }
                            slice.Collide(m_nonPausingGameTime, slotInObj);
                            break;

                        case IOTemplate.IOType.Jellyfish:
                            if (m_shieldStrength > 0)
                            {
                                damageShield();
                            }
                            else
                            {
                                Common.logDebug("hit jellyfish");
                                m_killedByJellyfish++;
                                playerHit();
                            }
                            slice.Collide(m_nonPausingGameTime, slotInObj);
                            break;
                        case IOTemplate.IOType.Mutant:
                            if (m_shieldStrength > 0)
                            {
                                damageShield();
                            }
                            else
                            {
                                Common.logDebug("hit mutant");
                                m_killedByMutant++;
                                playerHit();
                            }
                            slice.Collide(m_nonPausingGameTime, slotInObj);
                            break;
                        case IOTemplate.IOType.Piranha:
                            if (m_shieldStrength > 0)
                            {
                                damageShield();
                            }
                            else
                            {
                                Common.logDebug("hit piranha");
                                m_killedByPiranha++;
                                playerHit();
                            }
                            slice.Collide(m_nonPausingGameTime, slotInObj);
                            break;
                        case IOTemplate.IOType.Shield:
                            // turnOnShield only replaces the shield when the new strength is
                            // higher.
                            turnOnShield(slice.InteractiveObjects[slotInObj].InteractiveObjectTemplate.Strength);
                            slice.consume(m_nonPausingGameTime, slotInObj);

                            if (AudioManager.SFXOn)
                            {
                                m_PlayerSpeech.clip = Resources.Load<AudioClip>("SoundFX/" + m_fairyTemplate.Name + "/" + m_fairyTemplate.Name + " Shield");
                                m_PlayerSpeech.Play();
                            }

                            m_totalPickups++;
                            m_tutorialManager.pickedUp(obj.InteractiveObjectTemplate.ObjectType.ToString());

                            break;
                        case IOTemplate.IOType.SlowDown:
                            // The slow-down speed comes from the table by Strength minus one, so
                            // Strength must be 1 to 4.
                            m_speedUpAmount = SLOW_DOWN_BOOSTS[slice.InteractiveObjects[slotInObj].InteractiveObjectTemplate.Strength - 1];
                            m_speedUpTimer = SLOW_DOWN_TIME;
                            slice.consume(m_nonPausingGameTime, slotInObj);
                            m_totalPickups++;
                            m_tutorialManager.pickedUp(obj.InteractiveObjectTemplate.ObjectType.ToString());

                            break;
                        case IOTemplate.IOType.SpeedUp:
                            slice.consume(m_nonPausingGameTime, slotInObj);
                            m_speedUpAmount = SPEED_UP_BOOSTS[slice.InteractiveObjects[slotInObj].InteractiveObjectTemplate.Strength - 1];
                            m_speedUpTimer = SPEED_UP_TIME;
                            m_totalPickups++;
                            m_tutorialManager.pickedUp(obj.InteractiveObjectTemplate.ObjectType.ToString());

                            break;
                        case IOTemplate.IOType.MutantSpell:
                            // Each spell pickup adds to the temporary stock, updates the button,
                            // and flies a copy to that spell's HUD position. Its highlighter is
                            // refreshed on the next updateLevel.
                            m_tempSpells[0]++;
                            checkSpellStock(0);
                            m_analyticsSpellCollected[0]++;
                            GameObject mutantSpell = slice.consume(m_nonPausingGameTime, slotInObj);
                            createMoveableObject(mutantSpell.transform.position, obj.InteractiveObjectTemplate.GameObjectMaster, new Vector3(0.9f, 0.35f, 0.0f), 0.8f, 0.1f);
                            m_totalPickups++;
                            m_spellTotalChanged = true;
                            m_tutorialManager.pickedUp(obj.InteractiveObjectTemplate.ObjectType.ToString());

                            break;
                        case IOTemplate.IOType.JellyfishSpell:
                            m_tempSpells[1]++;
                            checkSpellStock(1);
                            m_analyticsSpellCollected[1]++;
                            GameObject jellySpell = slice.consume(m_nonPausingGameTime, slotInObj);
                            createMoveableObject(jellySpell.transform.position, obj.InteractiveObjectTemplate.GameObjectMaster, new Vector3(0.9f, 0.59f, 0.0f), 0.8f, 0.1f);
                            m_totalPickups++;
                            m_spellTotalChanged = true;
                            m_tutorialManager.pickedUp(obj.InteractiveObjectTemplate.ObjectType.ToString());

                            break;
                        case IOTemplate.IOType.PiranhaSpell:
                            m_tempSpells[2]++;
                            checkSpellStock(2);
                            m_analyticsSpellCollected[2]++;
                            GameObject pirhanaSpell = slice.consume(m_nonPausingGameTime, slotInObj);
                            createMoveableObject(pirhanaSpell.transform.position, obj.InteractiveObjectTemplate.GameObjectMaster, new Vector3(0.9f, 0.78f, 0.0f), 0.8f, 0.1f);
                            m_totalPickups++;
                            m_spellTotalChanged = true;
                            m_tutorialManager.pickedUp(obj.InteractiveObjectTemplate.ObjectType.ToString());

                            break;

                        case IOTemplate.IOType.Bollabie:
                            // Adds the template's Strength, not one, and floats the new running
                            // total.
                            m_BollabiesCollected+=slice.InteractiveObjects[slotInObj].InteractiveObjectTemplate.Strength;
                            GameObject bolla = slice.consume(m_gameTime, slotInObj);
							createNumberedFadingObject(bolla.transform.position, obj.InteractiveObjectTemplate.GameObjectMaster, new Vector3(0.5f, 0.0f, 0.0f), 1.4f, 0.8f,m_BollabiesCollected,1.0f,new Vector3(80,0,0));

                            m_tutorialManager.pickedUp(obj.InteractiveObjectTemplate.ObjectType.ToString());
                            break;
                        case IOTemplate.IOType.TimeFreeze:
                            // The strength is used as seconds during which the game clock stops.
                            // Movement continues.
                            m_timeFreezeTimer = slice.InteractiveObjects[slotInObj].InteractiveObjectTemplate.Strength;
                            slice.consume(m_nonPausingGameTime, slotInObj);
                            m_totalPickups++;
                            m_tutorialManager.pickedUp(obj.InteractiveObjectTemplate.ObjectType.ToString());

                            break;
                        case IOTemplate.IOType.Heal:
                            // Strength is added, capped at MAX_LIVES. For example, 3 lives plus 2
                            // gives 4.
                            m_lives += slice.InteractiveObjects[slotInObj].InteractiveObjectTemplate.Strength;
                            if (m_lives > MAX_LIVES)
                            {
                                m_lives = MAX_LIVES;
                            }
                            GameObject heal = slice.consume(m_nonPausingGameTime, slotInObj);
                            createMoveableObject(heal.transform.position, obj.InteractiveObjectTemplate.GameObjectMaster, new Vector3(0.9f, 0.09f, 0.0f), 0.8f, 0.1f);
                            m_totalPickups++;
                            updateVisibleLives();
                            m_tutorialManager.pickedUp(obj.InteractiveObjectTemplate.ObjectType.ToString());
                            break;
                        case IOTemplate.IOType.BossTritannus:
                            slice.consume(m_nonPausingGameTime, slotInObj);
                            // Touching the boss object starts the battle. BossBattle then calls
                            // back into switchToBossBattleScreens and the other public methods.
                            startBossBattle(obj.InteractiveObjectTemplate.ObjectType);
                            break;
                        case IOTemplate.IOType.Maelstrom:
                            // Maelstrom toggles: touching one while inverted cancels the
                            // inversion, otherwise the inversion lasts Strength seconds.
                            if (m_invertControlsTimer > 0.0f)
                            {
                                m_invertControlsTimer = 0.0f;
                            }
                            else
                            {
                                m_invertControlsTimer = slice.InteractiveObjects[slotInObj].InteractiveObjectTemplate.Strength;
                            }
                            slice.consume(m_nonPausingGameTime, slotInObj);
                            m_tutorialManager.pickedUp(obj.InteractiveObjectTemplate.ObjectType.ToString());
                            break;
                        case IOTemplate.IOType.Eel:
                            if (m_shieldStrength > 0)
                            {
                                damageShield();
                            }
                            else
                            {
                                Common.logDebug("hit eel");
                                playerHit();
                            }
                            slice.Collide(m_nonPausingGameTime, slotInObj);
                            break;

                    }
                }
            }
            else if (m_inBossBattle && go.name == "BossSpell" && !m_bossBattle.BossWon && m_bossBattle.BossAttackPhase)
            {
                m_bossBattle.hitBySpell(go);
                if (m_shieldStrength > 0)
                {
                    damageShield();
                }
                else
                {
                    Common.logDebug("hit by boss spell");
                    playerHit();
                }
            }
        }
        else
        {
            // A spell's own collider. Template id 1 kills mutants, 2 jellyfish and 3 piranhas, and
            // a kill counts only when Slice.hit returns true. Any of these, a rock or a trident
            // makes the spell explode, even when its type is wrong.
            if (go != m_objCharacterRoot)
            {
                for (int i = 0; i < m_spells.Count; i++)
                {
                    if (m_spells[i].MatchGameObject(gameObj) && go.name.StartsWith("IO Slot"))
                    {

                        int slotInObj = int.Parse(go.name.Substring(8));
                        GameObject parent = go.transform.parent.gameObject;
                        int sliceNo = int.Parse(parent.name.Substring(6));
                        GameObject grandParent = parent.transform.parent.gameObject;
                        String[] segmentNos = (grandParent.name.Substring(8)).Split(',');
                        int pathNo = int.Parse(segmentNos[0]);
                        int sectionNo = int.Parse(segmentNos[1]);
                        InteractiveObject obj = m_level.Paths[pathNo].Sections[sectionNo].Slices[sliceNo].InteractiveObjects[slotInObj];
                        if (obj != null && obj.InteractiveObjectTemplate != null)
                        {
                            Common.logDebug("bullet hit " + obj.InteractiveObjectTemplate.ObjectType);
                            bool explode = false;
                            switch (obj.InteractiveObjectTemplate.ObjectType)
                            {
                                case IOTemplate.IOType.Mutant:
                                    if (m_spells[i].SpellTemplate.Id == 1)
                                    {
                                        if (m_level.Paths[pathNo].Sections[sectionNo].Slices[sliceNo].hit(slotInObj))
                                        {
                                            m_MutantsKilled++;
                                            createNumberedFadingObject(go.transform.position, obj.InteractiveObjectTemplate.GameObjectMaster, new Vector3(0.5f, 0.0f, 0.0f), 1.4f, 0.8f,m_MutantsKilled,0.25f,new Vector3(80,-60,0));
                                        }
                                        // Hit analytics use id minus one as their index and count
                                        // every matching hit, killed or not.
                                        m_analyticsSpellHit[0]++;
                                    }
                                    explode = true;
                                    break;
                                case IOTemplate.IOType.Jellyfish:
                                    if (m_spells[i].SpellTemplate.Id == 2)
                                    {
                                        if (m_level.Paths[pathNo].Sections[sectionNo].Slices[sliceNo].hit(slotInObj))
                                        {
                                            m_JellyFishKilled++;
                                            createNumberedFadingObject(go.transform.position, obj.InteractiveObjectTemplate.GameObjectMaster, new Vector3(0.5f, 0.0f, 0.0f), 1.4f, 0.8f,m_JellyFishKilled,0.25f,new Vector3(80,0,0));
                                        }
                                        m_analyticsSpellHit[1]++;
                                    }
                                    explode = true;
                                    break;
                                case IOTemplate.IOType.Piranha:
                                    if (m_spells[i].SpellTemplate.Id == 3)
                                    {
                                        if (m_level.Paths[pathNo].Sections[sectionNo].Slices[sliceNo].hit(slotInObj))
                                        {
                                            m_PiranhasKilled++;
                                            createNumberedFadingObject(go.transform.position, obj.InteractiveObjectTemplate.GameObjectMaster, new Vector3(0.5f, 0.0f, 0.0f), 1.4f, 0.8f,m_PiranhasKilled,0.25f,new Vector3(80,-60,0));
                                        }
                                        m_analyticsSpellHit[2]++;
                                    }
                                    explode = true;
                                    break;

                                case IOTemplate.IOType.Rock:
                                    explode = true;
                                    break;
                                case IOTemplate.IOType.Trident:
                                    explode = true;
                                    break;
                            }
                            if (explode)
                            {
                                Common.logDebug("explode");
                                m_spells[i].explode();
                            }
                        }
                        else
                        {
                            Common.logDebug("bullet hit something called " + go.name);
                        }
                    }
                }
                // Every spell collision is also checked against the boss while a battle runs.
                if (m_inBossBattle)
                {
                    m_bossBattle.checkHitBoss(gameObj, go);
                }
            }
        }
    }

    void startBossBattle(IOTemplate.IOType bossType)
    {
        m_inBossBattle = true;
        // The saved boss level sets which battle is built, and postGameUpdate raises it only after
        // a win.
        int bossLevel = SavedGameState.BossLevel;

        m_bossBattle = new BossBattle(this, bossType, m_playerCoursePosition, bossLevel);

    }

    public void switchToBossBattleScreens()
    {
        // Keeps the main-course position aside and moves to the boss path at progress 330, 2.25
        // units up. With m_inBossBattle set, setGameCameras picks the boss mount.
        m_backupCoursePosition = m_playerCoursePosition;
        m_playerCoursePosition = new CoursePosition();
        m_playerCoursePosition.TotalProgress = 330.0f;
        m_playerCoursePosition.GridOffset = new Vector3(0.0f, 2.25f, 0.0f);
        m_playerCoursePosition.CurrentPathID = m_level.getBossPath();

        m_objSeabed.SetActive(false);

        m_objBossHealthRoot.SetActive(true);

        setGameCameras();

        m_objBossHealthRoot.SetActive(true);
        for (int i = 0; i < NUM_SPELL_ICONS; i++)
        {
            m_btnSpells[i].gameObject.SetActive(false);
        }
        m_BossSpell.SetActive(true);

    }

    void endBossBattle()
    {
        // The battle object is cleared, so ChangeMode's m_bossBattle null checks see that no
        // battle remains.
        m_inBossBattle = false;
        m_bossBattle.destroy();
        m_bossBattle = null;
    }

    public void switchFromBossToMain()
    {
        m_objSeabed.SetActive(true);
        // Restores the main-course object saved by switchToBossBattleScreens, then re-picks the
        // camera for the current state.
        m_playerCoursePosition = m_backupCoursePosition;
        m_objBossHealthRoot.SetActive(false);
        setGameCameras();
        m_BossSpell.SetActive(false);
    }

    void updateBossBattle()
    {
        // BossBattle.update returns true once the battle is over, which tears it down.
        bool finished = m_bossBattle.update(m_playerCoursePosition);

        if (finished)
        {
            endBossBattle();
        }
    }

    public void btnBossTargetPressed()
    {
        Common.logDebug("Boss Target Button");
        m_tutorialManager.pressedButton("BossTarget");
        // Casts at a fixed point: horizontally centred and 490/768 of the screen height from the
        // bottom. On a 1080-pixel screen that is 529200 / 768, or 689 pixels.
        m_bossBattle.castSpell(new Vector3(Screen.width/2, 490*Screen.height/768));
    }

    /// <summary>
    /// Clones a picked-up object onto the HUD and tweens it for 0.2 seconds from its on-screen spot
    /// to a target given as fractions from the top-left. It destroys itself when the move ends.
    /// Scales are multiplied by half the screen height.
    /// </summary>
    void createMoveableObject(Vector3 originalPos, GameObject masterObject, Vector3 targetPosition, float startScale, float endScale)
    {
        Vector3 pos = m_camera.WorldToScreenPoint(originalPos);


		float SCALE_FACTOR = (float)Screen.height/2;
        GameObject obj = (GameObject)Instantiate(masterObject);
        obj.SetActive(true);
        Common.SetLayerRecursively(obj, 8);
        obj.transform.parent = m_hudRoot.transform;

        TweenPosition tweenPos = obj.AddComponent<TweenPosition>();
        tweenPos.from = new Vector3(pos.x-Screen.width/2, (Screen.height/2) - pos.y, 0);
        // For example, target (0.9, 0.35) on 1920×1080 gives 0.4 × 1920 = 768 and 1080 × 0.15 =
        // 162 from the centre.
        tweenPos.to = new Vector3((targetPosition.x - 0.5f) * Screen.width, Screen.height * (0.5f - targetPosition.y), 0);
        tweenPos.enabled = true;
        tweenPos.style = UITweener.Style.Once;
        tweenPos.duration = 0.2f;
        tweenPos.onFinished.Add(new EventDelegate(obj.AddComponent<SelfDestruct>(), "destroy"));

        TweenScale tweenScale = obj.AddComponent<TweenScale>();
        tweenScale.from = Vector3.one * startScale * SCALE_FACTOR;
        tweenScale.to = Vector3.one * endScale * SCALE_FACTOR;
        tweenScale.enabled = true;
        tweenScale.style = UITweener.Style.Once;
        tweenScale.duration = 0.2f;

        // The clone's particle systems are silenced and hidden, leaving only the mesh to fly.
        ParticleSystem[] allParticles = obj.GetComponentsInChildren<ParticleSystem>();
        for (int i = 0; i < allParticles.Length; i++)
        {
            	allParticles[i].enableEmission = false;
                allParticles[i].playOnAwake = false;
                allParticles[i].renderer.enabled = false;
        }
		// Non-gem clones get the self-illuminated shader and a grey tint.
		if(!obj.name.StartsWith("Gem"))
		{
	        Renderer[] rend = obj.GetComponentsInChildren<Renderer>();


	        for (int i = 0; i < rend.Length; i++)
	        {
				rend[i].material.shader=m_unlitTextured;
				rend[i].material.color=new Color(0.75f,0.75f,0.75f);
	        }
		}

    }

    /// <summary>
    /// Puts a number label on the HUD with a clone of the object as a child at offset. Over one
    /// second the label moves, scales and fades, then destroys itself. The tweens follow
    /// Time.timeScale.
    /// </summary>
    void createNumberedFadingObject(Vector3 originalPos, GameObject consumedObject, Vector3 targetPosition, float startScale, float endScale, int number, float iconScale, Vector3 offset)
    {
        float fadeTime = 1.0f;

        Vector3 pos = m_camera.WorldToScreenPoint(originalPos);
        GameObject obj = (GameObject)Instantiate(consumedObject);
        obj.SetActive(true);
        Common.SetLayerRecursively(obj, 5);
        GameObject lblNumber = (GameObject)Instantiate(m_lblNumberMaster);
        lblNumber.transform.parent = m_hudRoot.transform;
        lblNumber.transform.localScale = Vector3.one;

        lblNumber.GetComponent<UILabel>().text = number.ToString();

        obj.transform.parent = lblNumber.transform;
        obj.transform.localPosition = offset;

		obj.transform.localScale = obj.transform.localScale*0.5f*iconScale;

        TweenPosition tweenPos = lblNumber.AddComponent<TweenPosition>();
        tweenPos.from = new Vector3(pos.x-Screen.width/2, (Screen.height/2) - pos.y, 0)-offset;
        tweenPos.to = new Vector3((targetPosition.x - 0.5f) * Screen.width-80, Screen.height * (0.5f - targetPosition.y), 0);
        tweenPos.enabled = true;
        tweenPos.style = UITweener.Style.Once;
        tweenPos.duration = fadeTime;
        tweenPos.onFinished.Add(new EventDelegate(lblNumber.AddComponent<SelfDestruct>(), "destroy"));

        TweenScale tweenScale = lblNumber.AddComponent<TweenScale>();
        tweenScale.from = Vector3.one * startScale;
        tweenScale.to = Vector3.one * endScale;
        tweenScale.enabled = true;
        tweenScale.style = UITweener.Style.Once;
        tweenScale.duration = fadeTime;
        tweenScale.ignoreTimeScale = false;
					
		TweenAlpha tweenAlpha = lblNumber.AddComponent<TweenAlpha>();
        tweenAlpha.from = 1;
        tweenAlpha.to = 0;
        tweenAlpha.enabled = true;
			// The curve maps time to tween progress. At 0.8 seconds progress is 0.4, so alpha is 1
			// - 0.4 = 0.6, and it reaches 0 at the end.
			tweenAlpha.animationCurve = new AnimationCurve(new Keyframe(0.0f,0.0f), new Keyframe(0.8f,0.4f), new Keyframe(1,1));
		tweenAlpha.style = UITweener.Style.Once;
        tweenAlpha.duration = fadeTime;
        tweenAlpha.ignoreTimeScale = false;

        ParticleSystem[] allParticles = obj.GetComponentsInChildren<ParticleSystem>();
        for (int i = 0; i < allParticles.Length; i++)
        {
            	allParticles[i].enableEmission = false;
                allParticles[i].playOnAwake = false;
                allParticles[i].renderer.enabled = false;
        }
		lblNumber.GetComponent<FadeChildren>().setup();

    }





    void turnOnShield(int strength)
    {
        // Only a stronger shield replaces the current one. For example, strength 2 while 3 hits
        // remain is ignored. A shield rising from zero is made visible.
        if (strength > m_shieldStrength)
        {
            if (m_shieldStrength == 0)
            {
                m_objShield.SetActive(true);
            }
            m_shieldStrength = strength;
        }
    }

    void damageShield()
    {
        // Each absorbed hit removes one point, and the shield object hides when none are left.
        if (m_shieldStrength > 0)
        {
            m_shieldStrength--;
            if (m_shieldStrength == 0)
            {
                m_objShield.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Takes a life and refreshes the icons. On survival it plays the hit reactions and cancels any
    /// speed boost. On the last life it plays the death, lets the boss win if fighting, and enters
    /// Reviving.
    /// </summary>
    void playerHit()
    {
        m_takenDamage = true;
        m_lives--;
        updateVisibleLives();
        if (m_lives > 0)
        {
            if (AudioManager.SFXOn)
            {
                m_PlayerSpeech.clip = Resources.Load<AudioClip>("SoundFX/" + m_fairyTemplate.Name + "/" + m_fairyTemplate.Name + " Injured");


                m_PlayerSpeech.Play();

                if (m_inBossBattle)
                {
                    // Random.Range with integers excludes its maximum, so the sound is number 1 or
                    // 2.
                    m_bossBattle.m_boss.playSound(m_bossBattle.m_boss.CurrentBossTemplate.BossName + " Hits Fairy " + UnityEngine.Random.Range(1, 3));
                }
            }

            if (m_inBossBattle)
            {
                m_charAnimator.SetTrigger("Boss Hit");
            }
            else
            {
                m_charAnimator.SetTrigger("Hit");
            }

            if (!m_inBossBattle)
            {
                // Outside boss battles the hit also starts the collision slow-down.
                m_collisionRecoveryTimer = COLLISION_RECOVERY_TIME;
            }
            m_speedUpTimer = 0.0f;
        }
        else
        {
            if (AudioManager.SFXOn)
            {
                m_PlayerSpeech.clip = Resources.Load<AudioClip>("SoundFX/" + m_fairyTemplate.Name + "/" + m_fairyTemplate.Name + " Death");
                m_PlayerSpeech.Play();

            }

            if (m_inBossBattle)
            {
                m_bossBattle.BossWins();
            }
            m_charAnimator.SetInteger("Direction", -1);

            if (m_inBossBattle)
            {
                m_charAnimator.SetTrigger("Boss Die");
            }
            else
            {
                m_charAnimator.SetTrigger("Die");
            }

            ChangeMode(GameMode.Reviving);
        }

    }

    /// <summary>
    /// spellNo is 1 to 3. The target height is half a row above the character's slot height. The
    /// cast distance is 15, shortened to the current target's distance when closer.
    /// </summary>
    public void setupSpell(int spellNo)
    {
        Vector3 targetPos = new Vector3((m_desiredCharXSlot - 1) * Common.XSEPARATION, Common.YSEPARATION*(3-m_desiredCharYSlot - 0.5f), 0);
        float targetDistance=15.0f;
        if (m_currentTargetObject != null)
        {
            float distance = (m_objCharacterRoot.transform.position - m_currentTargetObject.GameObj.transform.position).magnitude;
            if (distance < targetDistance)
            {
                targetDistance = distance;
            }
        }
        Spell s = new Spell(this,gameObject, m_SpellTemplatesMan.getTemplate(spellNo),m_playerCoursePosition,targetPos, targetDistance,m_lastSpellCast==spellNo);
        m_spells.Add(s);

        m_lastSpellCast = spellNo;
        m_analyticsSpellFired[spellNo - 1]++;
    }

    public void spell1Pressed()
    {
        // Temporary stock is spent before saved stock. The checks and calls that follow are the
        // same for all three spell buttons.
        if (SavedGameState.SpellCount(0)+m_tempSpells[0] > 0)
        {
            setupSpell(1);
            if(m_tempSpells[0]>0)
            {
                m_tempSpells[0]--;
            }
            else
            {
                 SavedGameState.UseSpell(0);
            }
            m_charAnimator.SetTrigger("Spell 1");
            checkSpellStock(0);
            m_spellTotalChanged = true;
            m_usedSpells++;
            m_tutorialManager.pressedButton("MutantSpell");

        }
    }

    public void spell2Pressed()
    {
        if (SavedGameState.SpellCount(1)+m_tempSpells[1] > 0)
        {
            setupSpell(2);
            if(m_tempSpells[1]>0)
            {
                m_tempSpells[1]--;
            }
            else
            {
                 SavedGameState.UseSpell(1);
            }
            m_charAnimator.SetTrigger("Spell 2");
            checkSpellStock(1);
            m_spellTotalChanged = true;
            m_usedSpells++;
            m_tutorialManager.pressedButton("JellyfishSpell");

        }
    }

    public void spell3Pressed()
    {
        if (SavedGameState.SpellCount(2)+m_tempSpells[2] > 0)
        {
            setupSpell(3);
            if(m_tempSpells[2]>0)
            {
                m_tempSpells[2]--;
            }
            else
            {
                 SavedGameState.UseSpell(2);
            }
            m_charAnimator.SetTrigger("Spell 3");
            checkSpellStock(2);
            m_spellTotalChanged = true;
            m_usedSpells++;
            m_tutorialManager.pressedButton("PiranhaSpell");

        }
    }

    public void fish1Pressed()
    {

        // Fish only come from saved stock. Each use counts toward the UseFish and UseNoFish
        // challenges.
        if (SavedGameState.FishCount(0) > 0)
        {
            SavedGameState.UseFish(0);
            checkFishStock(0);
            m_usedFish++;
        }
    }

    public void fish2Pressed()
    {

        if (SavedGameState.FishCount(1) > 0)
        {
            SavedGameState.UseFish(1);
            checkFishStock(1);
            m_usedFish++;
        }
    }

    public void fish3Pressed()
    {

        if (SavedGameState.FishCount(2) > 0)
        {
            SavedGameState.UseFish(2);
            checkFishStock(2);
            m_usedFish++;
        }
    }

    #region UI Buttons

    public void btnPausePressed()
    {
        // ChangeMode(Paused) does not move the camera, so it is placed here. Pausing the
        // flythrough stops the countdown view, and updatePreGame resumes it.
        ChangeMode(GameMode.Paused);
        setGameCameras();
        m_pregameFlythrough.Paused = true;

    }

    /// <summary>
    /// Scores one challenge against the counters at the end of a run. Types not listed return
    /// false.
    /// </summary>
    private bool checkChallenge(int challengeNo)
    {
        switch (m_level.Challenges[challengeNo].Challenge_id)
        {
            case ChallengeTemplate.LevelChallenge.None:
                return false;
            case ChallengeTemplate.LevelChallenge.CollectGems:
                return (m_gemsCollected >= m_level.ChallengeParam[challengeNo]);
            case ChallengeTemplate.LevelChallenge.CollectNoPickups:
                return (m_totalPickups == 0);
            case ChallengeTemplate.LevelChallenge.CollectPickups:
                return (m_totalPickups >= m_level.ChallengeParam[challengeNo]);
            case ChallengeTemplate.LevelChallenge.DefeatBoss:
                return m_killedBoss;
            case ChallengeTemplate.LevelChallenge.DestroyJellyfish:
                return (m_JellyFishKilled>= m_level.ChallengeParam[challengeNo]);
            case ChallengeTemplate.LevelChallenge.DestroyMutants:
                return (m_MutantsKilled >= m_level.ChallengeParam[challengeNo]);
            case ChallengeTemplate.LevelChallenge.DestroyNoJellyfish:
                return (m_JellyFishKilled == 0);
            case ChallengeTemplate.LevelChallenge.DestroyNoMutants:
                return (m_MutantsKilled == 0);
            case ChallengeTemplate.LevelChallenge.DestroyNoPiranas:
                return (m_PiranhasKilled == 0);
            case ChallengeTemplate.LevelChallenge.DestroyPiranas:
                return (m_PiranhasKilled >= m_level.ChallengeParam[challengeNo]);
            case ChallengeTemplate.LevelChallenge.DoNotRevive:
                return (m_revived == 0);
            case ChallengeTemplate.LevelChallenge.FinishInTime:
                // Strictly less than: a 90-second limit fails at exactly 90.0 seconds on the game
                // clock.
                return (m_gameTime < m_level.ChallengeParam[challengeNo]);
            case ChallengeTemplate.LevelChallenge.FinishLevel:
                return (m_levelFinished);
            case ChallengeTemplate.LevelChallenge.SaveBollabies:
                return (m_BollabiesCollected >= m_level.ChallengeParam[challengeNo]);
            case ChallengeTemplate.LevelChallenge.TakeNoDamage:
                return (!m_takenDamage);
            case ChallengeTemplate.LevelChallenge.UseFish:
                return (m_usedFish >= m_level.ChallengeParam[challengeNo]);
            case ChallengeTemplate.LevelChallenge.UseNoFish:
                return (m_usedFish == 0);
            case ChallengeTemplate.LevelChallenge.UseNoSpells:
                return (m_usedSpells == 0);
            case ChallengeTemplate.LevelChallenge.UseSpells:
                return (m_usedSpells >= m_level.ChallengeParam[challengeNo]);

        }
        return false;
    }


    public void btnBackPressed()
    {
        Application.LoadLevel("LevelMap");
    }

    public void btnContinuePressed()
    {
        ChangeMode(GameMode.Normal);
    }

    public void btnMainMenuPressed()
    {
        Application.LoadLevel("MainMenu");
    }

    public void btnPlayPressed()
    {

        // Counters are reset before entering Normal, so ChangeMode and the first frame see the
        // fresh run.
        startLevel();
        ChangeMode(GameMode.Normal);
    }

    public void btnSharePressed()
    {
    }

    public void btnRestartPressed()
    {

        // A running boss battle is torn down first so the main-course position is restored.
        if (m_inBossBattle)
        {
            ForceQuitBossBattle();
        }
        if (!m_bossInLevel)
        {
            ChangeMode(GameMode.ChallengeScreen);
        }
        else
        {
            // A boss level restarts straight away with START_LIVES. Normal mode starts the current
            // track, then the number moves on and the next track plays.
            m_lives = START_LIVES;
            btnPlayPressed();
            AudioManager.TrackNumber = (AudioManager.TrackNumber + 1) % 4;
            playMusic("In Game Music " + (AudioManager.TrackNumber + 1), true);
        }
    }

    void ForceQuitBossBattle()
    {
        // The main position must be restored before the battle is destroyed, then the path roots,
        // sections and character are refreshed at once.
        switchFromBossToMain();
        endBossBattle();
        for (int i = 0; i < m_level.Paths.Count; i++)
        {
            if (m_level.Paths[i].PathID != m_playerCoursePosition.CurrentPathID)
            {
                m_level.Paths[i].Root.SetActive(false);
            }
            else
            {
                m_level.Paths[i].Root.SetActive(true);
            }
        }

        updateLevel();
        setPlayerObjectsPosition();
    }

    public void btnAddFish1Pressed()
    {
        // Each fish costs 1 from the balance.
        if (SavedGameState.Balance >= 1)
        {
            SavedGameState.BuyFish(0,1);
            checkFishStock(0);
        }
    }

    public void btnAddFish2Pressed()
    {
        if (SavedGameState.Balance >= 1)
        {
            SavedGameState.BuyFish(1,1);
            checkFishStock(1);
        }
    }

    public void btnAddFish3Pressed()
    {
        if (SavedGameState.Balance >= 1)
        {
            SavedGameState.BuyFish(2,1);
            checkFishStock(2);
        }
    }

    public void btnAddSpell1Pressed()
    {
        // The price comes from the current level index, the same value shown on the pause labels.
        // Buying marks the spell totals changed so highlighters refresh.
        if (SavedGameState.Balance >= Common.getSpellCost(m_currentLevelIndex))
        {
            SavedGameState.BuySpell(0, Common.getSpellCost(m_currentLevelIndex));
            m_analyticsSpellBrought[0]++;
            checkSpellStock(0);
            m_spellTotalChanged = true;
        }
    }

    public void btnAddSpell2Pressed()
    {
        if (SavedGameState.Balance >= Common.getSpellCost(m_currentLevelIndex))
        {
            SavedGameState.BuySpell(1, Common.getSpellCost(m_currentLevelIndex));
            m_analyticsSpellBrought[1]++;
            checkSpellStock(1);
            m_spellTotalChanged = true;
        }
    }

    public void btnAddSpell3Pressed()
    {
        if (SavedGameState.Balance >= Common.getSpellCost(m_currentLevelIndex))
        {
            SavedGameState.BuySpell(2, Common.getSpellCost(m_currentLevelIndex));
            m_analyticsSpellBrought[2]++;
            checkSpellStock(2);
            m_spellTotalChanged = true;
        }
    }

    public void btnAddLife1Pressed()
    {

        // Costs 50, or nothing during the tutorial's free life, which also requires being below
        // MAX_LIVES. updateVisibleLives hides the button once MAX_LIVES is reached.
        if (SavedGameState.Balance >= 50 || (m_tutorialManager.m_freeExtraLife && m_lives<MAX_LIVES))
        {
            m_lives++;
            m_livesBought++;
            if (!m_tutorialManager.m_freeExtraLife)
            {
                SavedGameState.AddCurrency(-50,false);
            }
            updateVisibleLives();
            m_tutorialManager.pressedButton("AddLife");
        }
    }
    public void btnRevivePressed()
    {
        // A free revive skips the confirmation. A paid one needs the balance for the cost before
        // the confirm panel opens, otherwise nothing happens.
        if (m_tutorialManager.m_freeRevive)
        {
            btnReviveConfirmPressed();
        }
        else if (SavedGameState.Balance >= Common.getReviveCost(m_currentLevelIndex))
        {
            m_objReviveQuestion.SetActive(false);
            m_objReviveConfirm.SetActive(true);
        }
    }

    public void btnReviveConfirmPressed()
    {
        // The balance is checked again, because the cost is charged here.
        if (SavedGameState.Balance >= Common.getReviveCost(m_currentLevelIndex) || m_tutorialManager.m_freeRevive)
        {

            Common.logDebug("revive pressed");
            if (!m_tutorialManager.m_freeRevive)
            {
                SavedGameState.AddCurrency(-Common.getReviveCost(m_currentLevelIndex),false);
            }
            // Starts the revive count-up. Lives reset to START_LIVES and any Maelstrom inversion
            // ends.
            m_reviveTimer = -REVIVE_TIME;
            m_lives = START_LIVES;
            updateVisibleLives();
            m_invertControlsTimer = 0.0f;
            m_revived++;
            m_charAnimator.SetTrigger("Revive");
            m_objReviveRoot.SetActive(false);
            m_objShopPanel.SetActive(false);
            if (AudioManager.SFXOn)
            {
                m_PlayerSFX.clip = Resources.Load<AudioClip>("SoundFX/General/Revive");
                m_PlayerSFX.Play();
            }
       }
    }

    public void btnNoRevivePressed()
    {
        // Declining the revive ends the run as unfinished. Non-boss levels go to a failed Tally
        // and boss levels to the map.
        postGameUpdate();
    }

    #endregion
	
	void OnApplicationPause(bool pauseStatus)
	{
		//only pause the game if we're in play mode
		if(!pauseStatus && m_gameMode == GameMode.Normal)
		{
			btnPausePressed();
		}
	}

    /// <summary>
    /// Called from postGameUpdate before BossLevel advances and before gems are zeroed. Boss events
    /// therefore report the boss just fought as BossLevel + 1, and the gem count is this run's.
    /// </summary>
    void sendAnalytics()
    {
        if (GoogleAnalytics.instance)
        {
            Common.logDebug("sending analytics");
            //spells:
            for (int i = 0; i < NUM_SPELL_ICONS; i++)
            {
                string actionName = "Mutant Spell";
                if (i == 1)
                {
                    actionName = "Jellyfish Spell";
                }
                else if (i == 2)
                {
                    actionName = "Piranha Spell";
                }

                // Each spell's bought, collected, fired and hit counts are sent as separate
                // events, and only when non-zero.
                if (m_analyticsSpellBrought[i] > 0)
                {
                    GoogleAnalytics.instance.LogEvent(actionName, "Bought", m_levelNo.ToString(), m_analyticsSpellBrought[i]);
                }
                if (m_analyticsSpellCollected[i] > 0)
                {
                    GoogleAnalytics.instance.LogEvent(actionName, "Collected", m_levelNo.ToString(), m_analyticsSpellCollected[i]);
                }
                if (m_analyticsSpellFired[i] > 0)
                {
                    GoogleAnalytics.instance.LogEvent(actionName, "Fired", m_levelNo.ToString(), m_analyticsSpellFired[i]);
                }
                if (m_analyticsSpellHit[i] > 0)
                {
                    GoogleAnalytics.instance.LogEvent(actionName, "Hit", m_levelNo.ToString(), m_analyticsSpellHit[i]);
                }
            }
            if (m_revived > 0)
            {
                if (m_bossInLevel)
                {
                    GoogleAnalytics.instance.LogEvent("Boss Battle", "Revived", (SavedGameState.BossLevel+1).ToString(), m_revived);
                }
                else
                {
                    GoogleAnalytics.instance.LogEvent("Level", "Revived", m_levelNo.ToString(), m_revived);
                }
            }
            if (!m_bossInLevel)
            {
                // A failed normal level adds to the saved fail count for the selected level.
                if (!m_levelFinished)
                {
                    SavedGameState.CountFailedLevel(SavedGameState.SelectedLevelNumber);
                    GoogleAnalytics.instance.LogEvent("Level", "Failed", m_levelNo.ToString(), 1);
                }
                else if (SavedGameState.SelectedLevelNumber >= SavedGameState.HighestFailedLevelNum)
                {
                    // A finished normal level at or above the highest failed level reports that
                    // level's fail count, or 0 when it is above it.
                    int prevFailCount = (SavedGameState.SelectedLevelNumber == SavedGameState.HighestFailedLevelNum) ? SavedGameState.HighestLevelFailCount : 0;
                    GoogleAnalytics.instance.LogEvent("Level", "Finished", m_levelNo.ToString(), prevFailCount);
                }
            }

            if (m_gemsCollected > 0)
            {
                GoogleAnalytics.instance.LogEvent("Gems", "Collected", m_levelNo.ToString(), m_gemsCollected);
            }
            if (m_livesBought > 0)
            {
                GoogleAnalytics.instance.LogEvent("Max Lives", "Brought", m_levelNo.ToString(), m_livesBought);
            }
            if (m_bossInLevel)
            {
                // A boss level counts as won if the boss was killed, lost if the portal was never
                // reached, and drawn otherwise.
                if (m_killedBoss)
                {
                    GoogleAnalytics.instance.LogEvent("Boss Battle", "Won", (SavedGameState.BossLevel + 1).ToString(), 0);
                }
                else if (!m_levelFinished)
                {
                    GoogleAnalytics.instance.LogEvent("Boss Battle", "Lost", (SavedGameState.BossLevel + 1).ToString(), 0);
                }
                else
                {
                    GoogleAnalytics.instance.LogEvent("Boss Battle", "Drew", (SavedGameState.BossLevel + 1).ToString(), 0);
                }
            }
        }
        else
        {
            Debug.LogWarning("no Analytics instance");
        }
        
    }
}
