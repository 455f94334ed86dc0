/*
 * Runs one boss fight as a timed sequence of phases: fade in, three rounds of boss attack then
 * player counter-attack, boss death, celebration and fade out. update advances its own fight clock
 * each frame and steps to the next BattlePhase enum value whenever the current phase's length has
 * run out. It passes the phase progress on to the Boss. StartBattlePhase sets each phase's length
 * and side effects, then stamps the start time that progress is measured from. Player spells live
 * in m_antiBossSpells: castSpell adds them, update ticks and prunes them, and checkHitBoss lets a
 * killing hit jump straight to PostBossBattleBossDead.
 */
using UnityEngine;
using System.Collections.Generic;

public class BossBattle {
    /// <summary>
    /// Token limits that BossResetManager applies when it grants tokens on a reset.
    /// </summary>
    internal static int MaxTokenAmount = 50;
    internal static int DefaultTokenAmount = 10;
    /// <summary>
    /// Phase lengths in seconds of m_bossGameTime, which StartBattlePhase and its helpers assign to
    /// m_currentPhaseLength.
    /// </summary>
    private const float FADELENGTH = 0.5f;
    private const float BOSS_DEATH = 2;
    private const float CELEBRATE_LENGTH = 3;
    private const float PREPARE_ENEMY_ATTACK_LENGTH = 1;
    private const float ENEMY_ATTACK_LENGTH = 20;
    private const float PREPARE_COUNTER_ATTACK_LENGTH = 1;
    private const float COUNTER_ATTACK_LENGTH = 20;
    /// <summary>
    /// Local pose of the boss camera mount during boss attacks. The COUNTER pair is the pose for
    /// counter-attacks, and update blends between the two during the prepare phases.
    /// </summary>
    Vector3 DEFAULT_CAMERA_POS = new Vector3(0, 1.9f, 2.5f);
    Vector3 DEFAULT_CAMERA_ANGLE = new Vector3(10, -180, 0);
    Vector3 COUNTER_CAMERA_POS = new Vector3(0,1.7f,2.5f);
    Vector3 COUNTER_CAMERA_ANGLE = new Vector3(0,-180,0);
    internal static bool BossEnabled=true;
    /// <summary>
    /// Fight clock that all phase timing is measured on. update advances it, except while the
    /// tutorial holds the boss still in CounterAttack1.
    /// </summary>
    float m_bossGameTime;
    private float m_currentPhaseStart;
    private float m_currentPhaseLength;
    /// <summary>
    /// Fight time of the last glance animation or the last hit by a boss spell; a new glance needs
    /// 3 seconds since then.
    /// </summary>
    float m_lastGlance = 0;

private static float SpellChargeTime = 0.7f;
/// <summary>
/// Ranges from 0 to 1 and refills at 1/SpellChargeTime per second, so an empty charge is full again
/// after 0.7 seconds.
/// </summary>
private float m_spellCharge = 1f;

internal float SpellCharge {
    get { return m_spellCharge;}
}

    /// <summary>
    /// Order matters: update advances by adding one to the enum value, so inserting or reordering
    /// entries changes the sequence of the fight.
    /// </summary>
    public enum BattlePhase { Start, PreBossBattleFadeUp, PreBossBattleFadeDown, PrepareEnemyAttack1, EnemyAttack1, PrepareCounterAttack1, CounterAttack1, PrepareEnemyAttack2, EnemyAttack2, PrepareCounterAttack2, CounterAttack2 , PrepareEnemyAttack3, EnemyAttack3, PrepareCounterAttack3, CounterAttack3, PostBossBattleBossDead, PostBossBattleCelebrate, PostBossBattleFadeUp, PostBossBattleFadeDown, End };
    BattlePhase m_currentBattlePhase;

    private BattlePhase CurrentBattlePhase {
        get { return m_currentBattlePhase; }
        set {m_currentBattlePhase = value; }
    }
    GameObject m_objUIWhiteout;

    Game m_game;
    public Boss m_boss;
    private List<AntiBossSpell> m_antiBossSpells = new List<AntiBossSpell>();

    public bool CounterPhase {
        get { return (m_currentBattlePhase == BattlePhase.CounterAttack1 || m_currentBattlePhase == BattlePhase.CounterAttack2 || m_currentBattlePhase == BattlePhase.CounterAttack3); }
    }

    public bool PrepareCounterPhase {
        get { return (m_currentBattlePhase == BattlePhase.PrepareCounterAttack1 || m_currentBattlePhase == BattlePhase.PrepareCounterAttack2 || m_currentBattlePhase == BattlePhase.PrepareCounterAttack3); }
    }

    public bool BossAttackPhase {
        get { return (m_currentBattlePhase == BattlePhase.EnemyAttack1 || m_currentBattlePhase == BattlePhase.EnemyAttack2 || m_currentBattlePhase == BattlePhase.EnemyAttack3); }
    }

    public bool PrepareAttackPhase {
        get { return (m_currentBattlePhase == BattlePhase.PrepareEnemyAttack1 || m_currentBattlePhase == BattlePhase.PrepareEnemyAttack2 || m_currentBattlePhase == BattlePhase.PrepareEnemyAttack3); }
    }

    public float BossGameTime {
        get { return m_bossGameTime; }
        set { m_bossGameTime = value; }
    }
    private bool m_bossWon;
    public bool BossWon {
        get { return m_bossWon;}
        set {m_bossWon =value;}
    }
    /// <summary>
    /// Looks up the boss template by type and its level settings by level number, then builds the
    /// Boss on the level's boss path. The whiteout sprite found here is used by the fade phases.
    /// </summary>
    public BossBattle(Game game, IOTemplate.IOType bossType, CoursePosition playerPosition, int bossLevel) {

        m_game = game;
        BossTemplate template = game.m_bossTemplateManager.getTemplate(bossType);
        BossLevelTemplate levelTemplate = template.getLevelTemplate(bossLevel);

        m_boss = new Boss(game, template, playerPosition, game.m_level.getBossPath(), levelTemplate);
        m_objUIWhiteout = GameObject.Find("GameController/UI Root/HUD/imgWhiteout");
    }

    /// <summary>
    /// Called once per frame; returns true once the End phase is reached and false otherwise.
    /// </summary>
    public bool update(CoursePosition playersPosition) {
        // For example, 0.35 seconds of frame time raises a charge of 0 to 0.5.
        m_spellCharge += Time.deltaTime/SpellChargeTime;
        if(m_spellCharge > 1) {
            m_spellCharge = 1;
        }
        // The clock pauses only when the tutorial forbids boss movement and the phase is
        // CounterAttack1; in every other phase it keeps running.
        if(m_game.m_tutorialManager.m_bossCantMove == false || m_currentBattlePhase != BattlePhase.CounterAttack1) {
            m_bossGameTime += Time.deltaTime;
        }

        // At most one phase step happens per frame, and none while BossWon is set, so a boss win
        // freezes the current phase until ClearSpells clears the flag. With the fields at their
        // defaults (phase Start, length zero), the first frame with positive time moves to
        // PreBossBattleFadeUp. When CounterAttack3 times out, the step lands on
        // PostBossBattleBossDead.
        if (m_bossGameTime > m_currentPhaseStart + m_currentPhaseLength && !BossWon) {
            BattlePhase newPhase = (BattlePhase)((int)m_currentBattlePhase +1);
            StartBattlePhase(newPhase);
        }

        if (m_currentBattlePhase == BattlePhase.End) {
            return true;
        }

        // Passes the fraction of the phase elapsed and the seconds left in it. For example, a
        // phase starting at 10 with length 20 gives 0.25 and 15 at time 15.
        m_boss.update(playersPosition, m_bossGameTime, (m_bossGameTime - m_currentPhaseStart) / m_currentPhaseLength, m_currentPhaseLength - (m_bossGameTime - m_currentPhaseStart));

        // Iterates backwards so that RemoveAt does not shift spells not yet visited. A spell whose
        // update returns false is dropped from the list.
        for (int i= m_antiBossSpells.Count-1; i>=0;i--) {
            if(!m_antiBossSpells[i].update()) {
                m_antiBossSpells.RemoveAt(i);
            }
        }
        // Over the prepare-counter phase the camera moves to the counter pose and the health bar
        // fades in from 0 to 1; Vector3.Lerp clamps its fraction to the range 0 to 1.
        if (PrepareCounterPhase) {
            m_game.CameraMountBoss.transform.localPosition = Vector3.Lerp(DEFAULT_CAMERA_POS, COUNTER_CAMERA_POS, (m_bossGameTime - m_currentPhaseStart) / m_currentPhaseLength);
            m_game.CameraMountBoss.transform.localEulerAngles = Vector3.Lerp(DEFAULT_CAMERA_ANGLE, COUNTER_CAMERA_ANGLE, (m_bossGameTime - m_currentPhaseStart) / m_currentPhaseLength);
            m_boss.ProgBossHealth.alpha = (m_bossGameTime-m_currentPhaseStart)/m_currentPhaseLength ;
        } else if (BossAttackPhase) {
            // After 3 seconds without a glance, each frame has a 2 in 1000 chance of starting one,
            // split evenly between left and right.
            if (m_bossGameTime - m_lastGlance > 3) {
                int result = UnityEngine.Random.Range(0, 1000);
                if (result < 2) {
                    if (UnityEngine.Random.Range(0, 100) < 50) {
                        m_game.CharAnimator.SetTrigger("Glance Behind Left");
                    } else {
                        m_game.CharAnimator.SetTrigger("Glance Behind Right");
                    }
                    m_lastGlance = m_bossGameTime;

                }
            }
        } else if (m_currentBattlePhase == BattlePhase.PrepareEnemyAttack2 || m_currentBattlePhase == BattlePhase.PrepareEnemyAttack3) {
            // Before the second and third boss attacks, the camera blend runs in reverse and the
            // health bar fades out; PrepareEnemyAttack1 does not take this branch.
            m_game.CameraMountBoss.transform.localPosition = Vector3.Lerp( COUNTER_CAMERA_POS, DEFAULT_CAMERA_POS, (m_bossGameTime - m_currentPhaseStart) / m_currentPhaseLength);
            m_game.CameraMountBoss.transform.localEulerAngles = Vector3.Lerp( COUNTER_CAMERA_ANGLE, DEFAULT_CAMERA_ANGLE, (m_bossGameTime - m_currentPhaseStart) / m_currentPhaseLength);
            m_boss.ProgBossHealth.alpha = 1 - (m_bossGameTime - m_currentPhaseStart) / m_currentPhaseLength;
            
        }
        return false;
    }

    /// <summary>
    /// Runs the side effects of the phase being entered and sets m_currentPhaseLength inside the
    /// switch. Only afterwards are the start time and the phase stored, so the new phase is
    /// measured from the current clock and any overrun of the old phase is dropped. Callers can
    /// also enter a phase directly, as checkHitBoss does.
    /// </summary>
    public void StartBattlePhase(BattlePhase newPhase) {
        switch (newPhase) {
            case BattlePhase.PreBossBattleFadeUp:
                // Shows the whiteout and replays its alpha tween from the beginning, so each fade
                // starts from the same state.
                m_objUIWhiteout.GetComponent<UISprite>().enabled = true;
                m_objUIWhiteout.GetComponent<TweenAlpha>().ResetToBeginning();
                m_objUIWhiteout.GetComponent<TweenAlpha>().PlayForward();
                m_currentPhaseLength = FADELENGTH;
                break;
            case BattlePhase.PreBossBattleFadeDown:
                // The health bar is looked up here, before any prepare phase writes its alpha. It
                // starts full and hidden until the first prepare-counter phase fades it in.
                m_game.switchToBossBattleScreens();
                m_boss.ProgBossHealth = GameObject.Find("GameController/UI Root/HUD/bossHealth").GetComponent<UIProgressBar>();
                m_boss.ProgBossHealth.value = 1;
                m_boss.ProgBossHealth.alpha = 0;
                // Sets the light angle for the fight; tidyUp sets it back.
                GameObject.Find("GameController/CharacterPlane/Directional light").transform.localEulerAngles = new Vector3(50, 150, 0);
                m_currentPhaseLength = FADELENGTH;
                break;
            case BattlePhase.PrepareEnemyAttack1:
                // The whiteout stays enabled through both opening fades and is hidden only when
                // the first attack round begins.
                m_objUIWhiteout.GetComponent<UISprite>().enabled = false;
                prepareNewEnemyAttackPhase();
                break;

            case BattlePhase.PrepareEnemyAttack2:
            case BattlePhase.PrepareEnemyAttack3:
                prepareNewEnemyAttackPhase();
                break;
            case BattlePhase.EnemyAttack1:
            case BattlePhase.EnemyAttack2:
            case BattlePhase.EnemyAttack3:
                startNewEnemyAttackPhase();
                break;
            case BattlePhase.PrepareCounterAttack1:
                m_boss.playSound(m_boss.CurrentBossTemplate.BossName + " Dodge Phase 1");
                // The character goes to the centre, with half a second more preparation, only when
                // the tutorial manager holds exactly one tutorial.
                prepareNewPlayerAttackPhase(m_game.m_tutorialManager.m_tutorials.Count == 1);
                break;

            case BattlePhase.PrepareCounterAttack2:
            case BattlePhase.PrepareCounterAttack3:
                prepareNewPlayerAttackPhase(false);
                break;
            case BattlePhase.CounterAttack1:
            case BattlePhase.CounterAttack2:
            case BattlePhase.CounterAttack3:
                startNewCounterAttackPhase();
                break;
            // Reached either from checkHitBoss when the boss dies or by stepping on from
            // CounterAttack3.
            case BattlePhase.PostBossBattleBossDead:
                m_currentPhaseLength = BOSS_DEATH;
                break;
            case BattlePhase.PostBossBattleCelebrate:
                m_game.CharAnimator.SetBool("Backstroke", false);
                m_game.CharAnimator.SetTrigger("Boss Celebrate");
                m_currentPhaseLength = CELEBRATE_LENGTH;
                break;

            case BattlePhase.PostBossBattleFadeUp:
                m_objUIWhiteout.GetComponent<UISprite>().enabled = true;
                m_objUIWhiteout.GetComponent<TweenAlpha>().ResetToBeginning();
                m_objUIWhiteout.GetComponent<TweenAlpha>().PlayForward();
                m_currentPhaseLength = FADELENGTH;
                break;
            case BattlePhase.PostBossBattleFadeDown:
                // Restores the camera, light and spells before the screens switch back to the main
                // game.
                tidyUp();
                m_game.switchFromBossToMain();
                m_currentPhaseLength = FADELENGTH;
                break;
            case BattlePhase.End:
                // The length is left unchanged here; update returns true on this phase before it
                // ticks the boss.
                m_objUIWhiteout.GetComponent<UISprite>().enabled = false;
                break;
        }
        // Every phase change is reported to the tutorial manager as "BattlePhase=" plus the enum
        // name.
        m_game.m_tutorialManager.addEvent("BattlePhase=" + newPhase.ToString());
        m_currentPhaseStart = m_bossGameTime;
        m_currentBattlePhase = newPhase;
    }

    /// <summary>
    /// Returns the camera mount to the default pose, destroys every live anti-boss spell and
    /// restores the light angle. Called on the way out of the fight and by destroy.
    /// </summary>
    private void tidyUp() {
        m_game.CharAnimator.SetBool("Backstroke", false);

        m_game.CameraMountBoss.transform.localPosition = DEFAULT_CAMERA_POS;
        m_game.CameraMountBoss.transform.localEulerAngles = DEFAULT_CAMERA_ANGLE;
        for (int i=0;i<m_antiBossSpells.Count;i++) {
            m_antiBossSpells[i].destroy();
        }
        GameObject.Find("GameController/CharacterPlane/Directional light").transform.localEulerAngles = new Vector3(50, -30, 0);
    }
    /// <summary>
    /// Also turns off the backstroke that prepareNewPlayerAttackPhase turned on.
    /// </summary>
    private void prepareNewEnemyAttackPhase() {
        m_currentPhaseLength = PREPARE_ENEMY_ATTACK_LENGTH;
        m_boss.PrepareAttackRun(m_bossGameTime);
        m_game.CharAnimator.SetBool("Backstroke",false);
    }

    private void startNewEnemyAttackPhase() {
        m_currentPhaseLength = ENEMY_ATTACK_LENGTH;
        m_boss.StartAttackRun(m_bossGameTime);
    }
    
    /// <summary>
    /// Length is 1 second, or 1.5 seconds with gotoCentre. The character's desired slot is set to 4
    /// and it swims backstroke for the counter-attack.
    /// </summary>
    private void prepareNewPlayerAttackPhase(bool gotoCentre) {
        m_currentPhaseLength = PREPARE_COUNTER_ATTACK_LENGTH;
        if(gotoCentre) {
            m_currentPhaseLength += 0.5f;
        }
        m_boss.PrepareDefence(m_bossGameTime, gotoCentre);

        m_game.DesiredCharSlot = 4;
        m_game.CharAnimator.SetBool("Backstroke", true);
    }

    private void startNewCounterAttackPhase() {

        m_currentPhaseLength = COUNTER_ATTACK_LENGTH;
        m_boss.StartDefence(m_bossGameTime);
    }

    internal void destroy() {
        tidyUp();
        m_boss.destroyObjects();
    }

    /// <summary>
    /// The charge drops to zero whether or not the ray meets the boss target plane. A hit point is
    /// converted into the character plane's local space, becomes a new spell from spell template 1,
    /// and triggers the cast animation.
    /// </summary>
    internal void castSpell(Vector3 touchCoords) {
        m_spellCharge = 0;
        Ray ray = m_game.m_camera.ScreenPointToRay(touchCoords);
        Plane plane = m_boss.getTargetPlane();
        float enter;
        if (plane.Raycast(ray, out enter)) {
            Vector3 targetPosition = ray.GetPoint(enter);
            Vector3 localTargetPosition = m_game.ObjCharacterPlane.transform.InverseTransformPoint(targetPosition);
            AntiBossSpell spell = new AntiBossSpell(m_game, m_game.ObjCharacterPlane, m_game.SpellTemplatesMan.getTemplate(1), localTargetPosition);
            m_antiBossSpells.Add(spell);
            m_game.CharAnimator.SetTrigger("Boss Spell");

        }
    }

    /// <summary>
    /// Acts only when the target is the boss root. The first spell that owns the missile explodes
    /// and the boss takes one hit; if that hit kills the boss, the fight jumps straight to
    /// PostBossBattleBossDead from whatever phase it is in. The break limits each collision to one
    /// hit.
    /// </summary>
    internal void checkHitBoss(GameObject missileObject, GameObject targetObject) {
        if (targetObject == m_boss.RootObject) {
            for (int i = 0; i < m_antiBossSpells.Count; i++) {
                if (m_antiBossSpells[i].MatchGameObject(missileObject)) {
                    bool bossDied = m_boss.hit();
                    m_antiBossSpells[i].explode();
                    if (bossDied) {
                        StartBattlePhase(BattlePhase.PostBossBattleBossDead);
                    }
                    m_game.m_tutorialManager.addEvent("BossHit");
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Resetting m_lastGlance delays the next glance by at least 3 seconds after the player is hit.
    /// </summary>
    internal void hitBySpell(GameObject spellObject){
        m_boss.explodeSpell(spellObject);
        m_lastGlance = m_bossGameTime;
    }

    /// <summary>
    /// True only during the two closing fade phases.
    /// </summary>
    public bool ExitFade {
        get { return (m_currentBattlePhase == BattlePhase.PostBossBattleFadeUp || m_currentBattlePhase == BattlePhase.PostBossBattleFadeDown); }
    }

    /// <summary>
    /// Setting the flag stops update from advancing phases; ClearSpells clears it again.
    /// </summary>
    public void BossWins() {
        m_bossWon = true; 
        m_boss.Wins();
        
    }

    internal void ClearSpells() {
        m_boss.ClearSpells();
        m_bossWon = false;
    }
}
