/*
 * Drives one boss enemy that trails the player along the course and alternates between attack runs
 * and defence phases. An outer behaviour, set by the Prepare and Start calls, picks which
 * per-frame routine update runs. Within it, an activity value steps through moving, waiting,
 * dropping spells and blocking. Spells it launches are kept in a list that update advances each
 * frame, dropping any that finish. Incoming hits lower the hit points unless the boss is blocking,
 * and the killing hit reports the gem reward to the game.
 */
using UnityEngine;
using System.Collections.Generic;

public class Boss
{
    /// <summary>
    /// Start is the default value, so a new boss only follows the player and advances spells until
    /// PrepareAttackRun or PrepareDefence is called.
    /// </summary>
    private enum BossBehaviour { Start, PrepareAttack, Attack, PrepareDefence, Defence };
    /// <summary>
    /// Dead is set only by the killing hit, and neither updateAttack nor updateDefence has a case
    /// for it, so the boss stops acting.
    /// </summary>
    private enum BossActivity { Waiting, Moving, DroppingSpell, Defending, Dead };

    /// <summary>
    /// Distance in course progress that the boss is kept behind the player, reapplied on every
    /// update.
    /// </summary>
    private const float BOSS_LAGS_PLAYER = 30f;
    private const float MIN_ATTACK_WAIT = 0.1f;
    private const float MAX_ATTACK_WAIT = 0.5f;
    private const float MIN_WAIT_LENGTH = 0.1f;
    private const float MAX_WAIT_LENGTH = 1f;
    private const float MIN_DIRECTION_CHANGE_TIME = 1f;
    private const float MAX_DIRECTION_CHANGE_TIME = 2f;
    private const float BLOCK_TIME = 3f;

    private BossBehaviour m_currentBehaviour;
    private BossActivity m_currentActivity;

    private BossTemplate m_currentBossTemplate;
    private BossLevelTemplate m_currentBossLevelTemplate;

    private GameObject m_rootObject;
    /// <summary>
    /// Smoothed unit heading used only while moving in the defence phase, so the boss turns
    /// gradually instead of snapping toward a new target.
    /// </summary>
    private Vector3 m_velocity;

    /// <summary>
    /// Animation blend magnitude, not the real movement rate: actual displacement always uses the
    /// template's MovementSpeed.
    /// </summary>
    private float m_speed;

    private Vector3 m_targetPosition;
    private int m_nextTargetSlot;
    private Animator m_animator;
    private float m_nextAttackTime;
    private bool m_bossWon;

    private GameObject m_gameObject;
    private GameObject m_projectileMaster;
    private GameObject m_explosionMaster;
    private CoursePosition m_coursePosition;

    private List <BossSpell> m_bossSpells = new List <BossSpell>();

    public BossLevelTemplate CurrentBossLevelTemplate
    {
        get { return m_currentBossLevelTemplate; }
        set { m_currentBossLevelTemplate = value; }
    }

    public BossTemplate CurrentBossTemplate
    {
        get { return m_currentBossTemplate; }
        set { m_currentBossTemplate = value; }
    }

    public bool BossWon
    {
        get { return m_bossWon; }
        set { m_bossWon = value; }
    }

    private float m_nextDecisionTime;
    private int m_hitpoints;

    private AudioSource m_bossSFX;

    private UIProgressBar m_progBossHealth;

    public GameObject RootObject
    {
        get { return m_rootObject; }
        set { m_rootObject = value; }
    }

    public UIProgressBar ProgBossHealth
    {
        get { return m_progBossHealth; }
        set { m_progBossHealth = value; }
    }

    private Game m_game;

    /// <summary>
    /// Builds a root object under the scene's GameController with the boss mesh as its child, 5
    /// units up. It then places the root on the course behind the player. Spell prefabs and sounds
    /// are found by the convention Spells/&lt;BossName&gt;/ and SoundFX/&lt;BossName&gt;/.
    /// </summary>
    public Boss(Game game, BossTemplate template, CoursePosition playerPosition, int levelPath, BossLevelTemplate bossLevelTemplate)
    {
        m_game = game;
        m_currentBossTemplate = template;
        m_currentBossLevelTemplate = bossLevelTemplate;
        m_rootObject = new GameObject("Boss Root");
        m_gameObject = (GameObject)GameObject.Instantiate(m_currentBossTemplate.MeshTemplate);
        m_gameObject.transform.parent = m_rootObject.transform;
        m_rootObject.transform.parent = GameObject.Find("GameController").transform;

        m_coursePosition = new CoursePosition();
        m_coursePosition.TotalProgress = playerPosition.TotalProgress - BOSS_LAGS_PLAYER;
        m_coursePosition.CurrentPathID = levelPath;
        // Derives PlanePosition and PlaneAngle from the new progress value so the root can be
        // placed on the level path.
        m_game.m_level.updateCourseSection(m_coursePosition, true);

        m_rootObject.transform.localPosition = m_coursePosition.PlanePosition;
        m_rootObject.transform.localEulerAngles = new Vector3(0f, m_coursePosition.PlaneAngle, 0f);

        m_gameObject.transform.localPosition = new Vector3(0f, 5f, 0f);

        m_projectileMaster = Resources.Load<GameObject>("Spells/" + template.BossName + "/" + template.BossName + "_Spell_Projectile");
        m_explosionMaster = Resources.Load<GameObject>("Spells/" + template.BossName + "/" + template.BossName + "_Spell_Explosion");

        m_animator = m_gameObject.GetComponentInChildren<Animator>();
        m_bossSFX = m_gameObject.GetComponent<AudioSource>();
        m_hitpoints = m_currentBossLevelTemplate.HitPoints;
    }

    /// <summary>
    /// Repositions the root on the course first, so the per-behaviour movement below works in the
    /// root's local space. Prepare behaviours only animate a pending move, because their targets
    /// were set when the behaviour was chosen.
    /// </summary>
    public void update(CoursePosition playerPosition, float bossGameTime, float phaseProgress, float timeRemaining)
    {
        m_coursePosition.TotalProgress = playerPosition.TotalProgress - BOSS_LAGS_PLAYER;
        m_game.m_level.updateCourseSection(m_coursePosition, true);

        m_rootObject.transform.localPosition = m_coursePosition.PlanePosition;
        m_rootObject.transform.localEulerAngles = new Vector3(0f, m_coursePosition.PlaneAngle, 0f);

        switch (m_currentBehaviour)
        {
            case BossBehaviour.PrepareAttack:
                if (m_currentActivity == BossActivity.Moving)
                {
                    updateMove(bossGameTime);
                }
                break;
            case BossBehaviour.Attack:
                if (!m_bossWon) updateAttack(bossGameTime, timeRemaining);
                break;

            case BossBehaviour.PrepareDefence:
                if (m_currentActivity == BossActivity.Moving)
                {
                    updateMove(bossGameTime);
                }
                break;
            case BossBehaviour.Defence:
                updateDefence(bossGameTime);
                break;
        }

        // Iterates backwards so RemoveAt does not shift an unvisited spell into the current index.
        // A spell is destroyed and dropped once its Update returns false.
        for (int i = m_bossSpells.Count - 1; i >= 0; i--)
        {
            if (!m_bossSpells[i].Update())
            {
                m_bossSpells[i].destroy();
                m_bossSpells.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Moves the mesh toward m_targetPosition at constant MovementSpeed. m_speed ramps at ten times
    /// MovementSpeed per second, only to drive the animator. With speed 10 and a 0.02 s frame, the
    /// step is 0.2 units and the blend reaches full in 5 frames.
    /// </summary>
    private void updateMove(float bossGameTime)
    {
        Vector3 direction = m_targetPosition - m_gameObject.transform.localPosition;
        // Arrival test: when the remaining distance is under one frame's step, the mesh snaps onto
        // the target rather than overshooting.
        if (direction.magnitude < Time.deltaTime * m_currentBossLevelTemplate.MovementSpeed)
        {
            m_gameObject.transform.localPosition = m_targetPosition;

            // Arriving during an attack run triggers a spell drop on the next update. In any other
            // behaviour the boss simply waits.
            if (m_currentBehaviour == BossBehaviour.Attack)
                m_currentActivity = BossActivity.DroppingSpell;
            else
                m_currentActivity = BossActivity.Waiting;

            m_animator.SetFloat("dirx", 0f);
            m_animator.SetFloat("diry", 0f);

            m_speed = 0f;
            return;
        }
        else
        {
            // Beyond 1 unit the blend accelerates up to MovementSpeed. Inside 1 unit it eases down
            // toward zero so the animation settles before arrival.
            if (direction.magnitude > 1f)
            {
                if (m_speed < m_currentBossLevelTemplate.MovementSpeed)
                {
                    m_speed += Time.deltaTime * m_currentBossLevelTemplate.MovementSpeed * 10f;
                    if (m_speed > m_currentBossLevelTemplate.MovementSpeed) m_speed = m_currentBossLevelTemplate.MovementSpeed;
                }
            }
            else
            {
                m_speed -= Time.deltaTime * m_currentBossLevelTemplate.MovementSpeed * 10f;
                if (m_speed < 0f) m_speed = 0f;
            }
        }

        // Dividing by MovementSpeed turns the blend into a 0..1 scale on the unit direction for
        // the dirx and diry parameters.
        Vector3 moveDir = direction.normalized * m_speed / m_currentBossLevelTemplate.MovementSpeed;
        m_animator.SetFloat("dirx", moveDir.x);
        m_animator.SetFloat("diry", moveDir.y);

        m_gameObject.transform.localPosition += direction.normalized * m_currentBossLevelTemplate.MovementSpeed * Time.deltaTime;
    }

    /// <summary>
    /// Attack loop: Waiting until m_nextDecisionTime, then choose a slot and move there, then try a
    /// drop, then wait again. The loop is skipped once the boss has won.
    /// </summary>
    private void updateAttack(float bossGameTime, float timeRemaining)
    {
        switch (m_currentActivity)
        {
            case BossActivity.Waiting:
                if (bossGameTime > m_nextDecisionTime)
                {
                    setTargetSlot(bossGameTime);
                }
                break;

            case BossActivity.DroppingSpell:
                // No drops in the final 2 seconds. A failed roll still returns to Waiting, with a
                // short 0.1 to 0.5 s pause before the next move.
                if (timeRemaining > 2f && UnityEngine.Random.Range(0f, 1f) < m_currentBossLevelTemplate.SpellDropChance)
                {
                    dropSpell(m_nextTargetSlot);
                    // Marks slots already used this volley so the extra spells land on distinct
                    // slots.
                    bool[] slotWasPicked = new bool[Common.NUM_INTERACTIVE_SLOTS];
                    slotWasPicked[m_nextTargetSlot] = true;
                    m_animator.SetTrigger("Drop Spell");

                    // Random.Range with integer arguments excludes the upper bound, so the sound
                    // suffix is 1 or 2; the same pattern is used for every boss sound.
                    playSound(m_currentBossTemplate.BossName + " Attack " + UnityEngine.Random.Range(1, 3));


                    // The upper bound is exclusive, so extra drops range from MinSpells-1 to
                    // MaxSpells-1. Counting the targeted drop, that gives MinSpells to MaxSpells
                    // in total; with 2 and 4 the boss drops 2, 3 or 4 spells.
                    int numEnemyDrops = UnityEngine.Random.Range(m_currentBossLevelTemplate.MinSpells - 1, m_currentBossLevelTemplate.MaxSpells);
                    for (int i = 0; i < numEnemyDrops; i++)
                    {
                        int dropSlot;
                        // Rerolls until an unmarked slot comes up.
                        do
                        {
                            dropSlot = UnityEngine.Random.Range(0, Common.NUM_INTERACTIVE_SLOTS);
                        } while (slotWasPicked[dropSlot]);
                        dropSpell(dropSlot);
                        slotWasPicked[dropSlot] = true;
                    }

                    //  Wait between actions
                    m_nextDecisionTime = bossGameTime + UnityEngine.Random.Range(m_currentBossLevelTemplate.MinWait, m_currentBossLevelTemplate.MaxWait);
                }
                else
                {
                    //  Wait between actions
                    m_nextDecisionTime = bossGameTime + UnityEngine.Random.Range(MIN_ATTACK_WAIT, MAX_ATTACK_WAIT);
                }

                m_currentActivity = BossActivity.Waiting;
                break;

            case BossActivity.Moving:
                updateMove(bossGameTime);
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Maps a slot index to a 3-column grid on the character plane. Column slot%3 gives x of -1, 0
    /// or +1 separations. Row slot/3 uses integer division, giving y of 2.5, 1.5 or 0.5
    /// separations. Slot 4, for example, is x 0 and y 1.5 separations, at depth 5.
    /// </summary>
    private void dropSpell(int slot)
    {
        float x = Common.XSEPARATION * (slot % 3 - 1);
        float y = Common.YSEPARATION * (3 - slot / 3 - 0.5f);
        BossSpell spell = new BossSpell(
            m_game.ObjCharacterPlane,
            m_gameObject.transform.position,
            new Vector3(x, y, 5f),
            m_projectileMaster,
            m_currentBossTemplate.BossName,
            m_currentBossLevelTemplate.SpellSpeed);
        m_bossSpells.Add(spell);
    }

    /// <summary>
    /// With probability SpellAccuracy, aims at the slot the player is heading for; otherwise it
    /// picks any slot. Only the column sets the boss position, at a fixed height of 7.
    /// </summary>
    private void setTargetSlot(float bossGameTime)
    {
        if (UnityEngine.Random.Range(0f, 1f) < m_currentBossLevelTemplate.SpellAccuracy)
        {
            m_nextTargetSlot = m_game.DesiredCharSlot;
        }
        else
        {
            m_nextTargetSlot = UnityEngine.Random.Range(0, Common.NUM_INTERACTIVE_SLOTS);
        }

        m_targetPosition = new Vector3(Common.XSEPARATION * (m_nextTargetSlot % 3 - 1), 7f, 0f);
        m_currentActivity = BossActivity.Moving;
    }


    /// <summary>
    /// Defence roams between random points. On each arrival it either blocks for BLOCK_TIME or
    /// pauses for 0.1 to 1 s. The tutorial flag stops it from starting new moves or blocking.
    /// </summary>
    private void updateDefence(float bossGameTime)
    {
        switch (m_currentActivity)
        {
            case BossActivity.Waiting:
                if (m_nextDecisionTime < bossGameTime)
                {
                    m_speed = 0f;
                    // m_nextDecisionTime stays in the past, so this is retried every frame until
                    // MoveToRandomTarget accepts a far enough point.
                    if (!m_game.m_tutorialManager.m_bossCantMove)
                    {
                        MoveToRandomTarget(bossGameTime);
                    }
                }
                break;

            case BossActivity.Moving:
                // A move can be redirected mid-way once its time budget from MoveToRandomTarget
                // has run out.
                if (m_nextDecisionTime < bossGameTime && !m_game.m_tutorialManager.m_bossCantMove)
                {
                    MoveToRandomTarget(bossGameTime);
                }

                Vector3 direction = (m_targetPosition - m_gameObject.transform.localPosition);
                if (direction.magnitude < Time.deltaTime * m_currentBossLevelTemplate.MovementSpeed)
                {
                    // Hits are ignored while Defending, because hit checks the activity.
                    if (UnityEngine.Random.Range(0f, 1f) < m_currentBossLevelTemplate.BlockChance && !m_game.m_tutorialManager.m_bossCantMove)
                    {
                        m_currentActivity = BossActivity.Defending;
                        m_animator.SetTrigger("Block");
                        m_nextDecisionTime = bossGameTime + BLOCK_TIME;
                    }
                    else
                    {
                        m_currentActivity = BossActivity.Waiting;
                        m_nextDecisionTime = bossGameTime + UnityEngine.Random.Range(MIN_WAIT_LENGTH, MAX_WAIT_LENGTH);
                    }

                    m_gameObject.transform.localPosition = m_targetPosition;
                    m_velocity = Vector3.zero;
                    m_speed = 0f;
                    m_animator.SetFloat("dirx", 0f);
                    m_animator.SetFloat("diry", 0f);
                    break;
                }


                // Turns the heading toward the target at a rate of 5 per second rather than
                // snapping. Position then advances along that smoothed heading at MovementSpeed.
                Vector3 newVelocity = Vector3.Lerp(m_velocity, direction.normalized, Time.deltaTime * 5f);

                if (direction.magnitude > 1f)
                {
                    // Here the blend rises at MovementSpeed per second, capped at 1, which is
                    // slower than the tenfold ramp in updateMove.
                    m_speed += Time.deltaTime * m_currentBossLevelTemplate.MovementSpeed;
                    if (m_speed > 1f) m_speed = 1f;
                }
                else
                {
                    m_speed -= Time.deltaTime * m_currentBossLevelTemplate.MovementSpeed;
                    if (m_speed < 0f) m_speed = 0f;
                }

                Vector3 moveDir = newVelocity.normalized * m_speed;
                m_animator.SetFloat("dirx", moveDir.x);
                m_animator.SetFloat("diry", moveDir.y);

                m_gameObject.transform.localPosition += newVelocity.normalized * Time.deltaTime * m_currentBossLevelTemplate.MovementSpeed;
                m_velocity = newVelocity.normalized;
                break;

            case BossActivity.Defending:
                // Once the block expires the boss tries to move. If the random point is rejected
                // it stays Defending, and so keeps blocking, until a later frame succeeds.
                if (m_nextDecisionTime < bossGameTime)
                {
                    m_speed = 0f;
                    MoveToRandomTarget(bossGameTime);
                }
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Picks a point with x in [-9, 20], y in [3, 12] and z 0. It accepts the point only if it lies
    /// more than 7 units from the current target, so short hops are never taken; a rejected pick
    /// changes nothing. The time budget squares a value from 1 to 2, giving 1 to 4 seconds.
    /// </summary>
    private void MoveToRandomTarget(float bossGameTime)
    {
        Vector3 newTarget = new Vector3(UnityEngine.Random.Range(-9f, 20f), UnityEngine.Random.Range(3f, 12f));
        if ((m_targetPosition - newTarget).magnitude > 7f)
        {
            m_currentActivity = BossActivity.Moving;
            m_targetPosition = newTarget;
            m_nextDecisionTime = bossGameTime + Mathf.Pow(UnityEngine.Random.Range(MIN_DIRECTION_CHANGE_TIME, MAX_DIRECTION_CHANGE_TIME), 2f);
        }
    }

    public void destroyObjects()
    {
        UnityEngine.Object.Destroy(m_rootObject);
        // Spells are not children of the boss root, so they are destroyed separately.
        ClearSpells();
    }

    internal void PrepareAttackRun(float bossGameTime)
    {
        m_currentBehaviour = BossBehaviour.PrepareAttack;
        // setTargetSlot already sets Moving; update then runs updateMove while this preparation is
        // active. Arrival outside Attack leaves the boss Waiting.
        setTargetSlot(bossGameTime);
        m_currentActivity = BossActivity.Moving;
    }

    internal void StartAttackRun(float bossGameTime)
    {
        m_currentBehaviour = BossBehaviour.Attack;
    }

    /// <summary>
    /// Without gotoCentre the current activity and target are kept, and update only continues a
    /// move already in progress.
    /// </summary>
    internal void PrepareDefence(float bossGameTime, bool gotoCentre)
    {
        if (gotoCentre)
        {
            m_targetPosition = new Vector3(8.3f, 6.5f, 0);
            m_currentActivity = BossActivity.Moving;
        }
        m_currentBehaviour = BossBehaviour.PrepareDefence;
    }

    internal void StartDefence(float bossGameTime)
    {
        m_currentBehaviour = BossBehaviour.Defence;
    }


    internal void getIntersection(Vector3 mousePos)
    {
    }


    internal Plane getTargetPlane()
    {
        // Plane facing the root's forward direction, passing through a point 5 units behind the
        // root along that axis.
        return new Plane(m_rootObject.transform.forward, m_rootObject.transform.position - m_rootObject.transform.forward * 5f);
    }

    /// <summary>
    /// Starts the matching spell's explosion with the explosion prefab. The spell leaves the list
    /// later, once its own Update reports it is finished.
    /// </summary>
    internal void explodeSpell(GameObject spellObject)
    {
        for (int i = 0; i < m_bossSpells.Count; i++)
        {
            if (spellObject == m_bossSpells[i].RootObject)
            {
                m_bossSpells[i].explode(m_explosionMaster);
                playSound(m_currentBossTemplate.BossName + " Hits Fairy " + UnityEngine.Random.Range(1, 3));
            }
        }
    }

    /// <summary>
    /// Returns true only on the hit that brings the count to exactly zero. A blocked hit costs
    /// nothing and plays a block sound.
    /// </summary>
    internal bool hit()
    {
        if (m_currentActivity != BossActivity.Defending)
        {
            m_hitpoints--;
            // The cast avoids integer division. With 10 hit points and 3 hits taken, the bar shows
            // 0.7.
            m_progBossHealth.value = (float)m_hitpoints / m_currentBossLevelTemplate.HitPoints;
            if (m_hitpoints == 0)
            {
                m_animator.SetTrigger("Die");
                m_game.KilledBoss(m_currentBossLevelTemplate.GemReward);
                m_currentActivity = BossActivity.Dead;
                m_speed = 0f;
                m_velocity = Vector3.zero;
                // Pinning the target to the current position leaves no pending movement after
                // death.
                m_targetPosition = m_gameObject.transform.localPosition;

                playSound(m_currentBossTemplate.BossName + " Defeated " + UnityEngine.Random.Range(1, 3));
                return true;
            }
            else
            {
                m_animator.SetTrigger("Hit");
                playSound(m_currentBossTemplate.BossName + " Damaged " + UnityEngine.Random.Range(1, 3));
            }
        }
        else
        {
            playSound(m_currentBossTemplate.BossName + " Blocks " + UnityEngine.Random.Range(1, 3));
            Debug.Log("blocked");
        }
        return false;
    }

    public void playSound(string filename)
    {
        if (AudioManager.SFXOn)
        {
            // Loads the clip by name on every call and swaps it into the single AudioSource. A new
            // sound replaces whatever was playing.
            m_bossSFX.clip = Resources.Load<AudioClip>("SoundFX/" + m_currentBossTemplate.BossName + "/" + filename);
            m_bossSFX.Play();
        }
    }

    internal void Wins()
    {
        // Setting m_bossWon stops further spell drops in updateAttack. ClearSpells resets it.
        m_bossWon = true;
        m_animator.SetTrigger("Celebrate");
        playSound(m_currentBossTemplate.BossName + " Victory " + UnityEngine.Random.Range(1, 3));
    }

    internal void ClearSpells()
    {
        for (int i = 0; i < m_bossSpells.Count; i++)
        {
            m_bossSpells[i].destroy();
        }
        m_bossSpells.Clear();
        // Clears the win flag so a boss reused after clearing can attack again.
        m_bossWon = false;
    }
}
