/*
 * Plays a fairy's spell as a three-phase effect. A Spell moves from WindUp to Projectile to
 * Impact, and in each phase it spawns a SpellComponent for every SpellTemplateComponent listed for
 * that phase. SpellTemplate and SpellTemplateComponent are parsed from JSON and hold timings,
 * prefabs and persistence flags; Spell and SpellComponent are the live objects built from them for
 * one cast. A caller constructs the Spell, calls update once per frame until it returns false, and
 * may call explode to jump to Impact. Phase progress restarts at zero with each phase, and
 * component start and end times are measured against it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;

/// <summary>
/// One visual piece of a spell: an empty root parented under the spell root, with an instance of
/// the template's prefab as its child, so moving or hiding the root moves or hides the prefab.
/// </summary>
public class SpellComponent {
    GameObject m_prefab; 
    GameObject m_componentRoot;
    GameObject m_bone;
    SpellTemplateComponent m_componentTemplate;
    bool m_active;

    public SpellComponent(FairyTemplate fairyTemplate, GameObject parent, SpellTemplateComponent componentTemplate) {
        m_componentRoot = new GameObject("Spell Component");
        m_componentRoot.transform.parent = parent.transform;
        m_componentRoot.transform.localEulerAngles = Vector3.zero;
        m_componentRoot.transform.localPosition = Vector3.zero;
        // The prefab keeps the template's own local rotation but sits at the root's origin.
        m_prefab = (GameObject)GameObject.Instantiate(componentTemplate.PrefabTemplate);
        m_prefab.transform.parent = m_componentRoot.transform;
        m_prefab.transform.localPosition = Vector3.zero;
        m_prefab.transform.localEulerAngles = componentTemplate.PrefabTemplate.transform.localEulerAngles; 
        m_componentTemplate = componentTemplate;
        // A positive StartTime keeps the root hidden until update sees phase progress reach it.
        if (componentTemplate.StartTime > 0) {
            m_componentRoot.SetActive(false);
            m_active = false;
        } else {
            m_active = true;
        }
        // Bone1 defaults to String.Empty, so only components naming a bone look it up;
        // GameObject.Find returns null when it is missing, and the component then follows no bone.
        if (componentTemplate.Bone1 != String.Empty) {
            m_bone = GameObject.Find(fairyTemplate.getBoneName(componentTemplate.Bone1));
            if (m_bone != null) Common.logDebug(m_bone + " " + m_bone.transform.position);
        }
    }

    public GameObject Prefab { get { return m_prefab; } set { m_prefab = value; } }
    public GameObject ComponentRoot { get { return m_componentRoot; } set { m_componentRoot = value; } }
    public SpellTemplateComponent ComponentTemplate { get { return m_componentTemplate; } set { m_componentTemplate = value; } }
    internal void Destroy() {
        GameObject.Destroy(m_componentRoot);
    }

    /// <summary>
    /// Returns false once phase progress passes EndTime (1000 unless set), after destroying the
    /// root; callers remove the component on false. Only one branch runs per call, so on the call
    /// that reveals a component it does not yet follow its bone. Bone following happens only during
    /// WindUp.
    /// </summary>
    internal bool update(float phaseProgress, SpellPhase currentPhase) {
        if (phaseProgress > m_componentTemplate.EndTime) {
            Destroy();
            return false;
        } else if (!m_active && phaseProgress >= m_componentTemplate.StartTime) {
            m_componentRoot.SetActive(true);
            m_active = true;
        } else if (m_active && m_bone != null && currentPhase == SpellPhase.WindUp) {
            m_componentRoot.transform.position = m_bone.transform.position;
        }
        return true;
    }

    /// <summary>
    /// Moves the root the given fraction of the way toward the target offset in x and y, and turns
    /// it to face that way. The look direction uses a fixed z of 10, so it always points forward
    /// with a tilt toward the target. z is then zeroed, so the root never moves in depth. Example:
    /// a root at (0,0,0) with target (2,1) and fraction 0.5 ends at (1,0.5,0).
    /// </summary>
    internal void adjustRoot(float percentage, Vector3 targetGridoffset) {
        Vector3 diff = targetGridoffset - m_componentRoot.transform.localPosition;
        diff.z = 10;
        m_componentRoot.transform.localEulerAngles = Quaternion.LookRotation(diff).eulerAngles;
        diff.z = 0;
        m_componentRoot.transform.localPosition = m_componentRoot.transform.localPosition + diff * percentage;
    }

    /// <summary>
    /// Swaps the child prefab for the PersistToProjectileAs prefab at the same place while keeping
    /// the root and its timing, so the piece carries on into the projectile phase with a new look.
    /// </summary>
    internal void ReplaceWithProjectile() {
        GameObject.Destroy(m_prefab);
        m_prefab = (GameObject)GameObject.Instantiate(m_componentTemplate.PersistToProjectileAs, m_componentRoot.transform.position, m_componentTemplate.PersistToProjectileAs.transform.rotation);
        m_prefab.transform.parent = m_componentRoot.transform;
        m_prefab.transform.localPosition = Vector3.zero;
        m_prefab.transform.localEulerAngles = m_componentTemplate.PersistToProjectileAs.transform.localEulerAngles;
    }
}

/// <summary>
/// One live cast. m_phaseProgress counts seconds since the current phase began. m_postition is the
/// spell's own point on the course. m_range is the remaining distance over which components steer
/// toward m_targetGridOffset.
/// </summary>
public class Spell {
    GameObject m_spellRoot;
    Game m_game;
    SpellTemplate m_spellTemplate;
    CoursePosition m_postition;
    SpellPhase m_phase;
    float m_phaseProgress;
    float m_range;
    List<SpellComponent> m_components = new List<SpellComponent>();
    AudioSource m_audioSource;
    Vector3 m_targetGridOffset;
    bool m_repeatSpell;
    /// <summary>
    /// m_repeatSpell must be set before startNewPhase, because the WindUp phase reads it to decide
    /// whether to play the fairy's voice line. The root takes the start point's plane position and
    /// angle.
    /// </summary>
    public Spell(Game game, GameObject parent, SpellTemplate spellTemplate, CoursePosition startPoint, Vector3 targetGridoffset, float range, bool repeatSpell) {
        m_spellTemplate = spellTemplate;
        m_game = game;
        m_repeatSpell = repeatSpell;
        m_spellRoot = new GameObject("Spell Root");
        m_audioSource = m_spellRoot.AddComponent<AudioSource>();
        m_audioSource.rolloffMode = AudioRolloffMode.Linear;
        m_spellRoot.transform.parent = parent.transform;
        m_spellRoot.transform.localPosition = startPoint.PlanePosition;
        m_spellRoot.transform.localEulerAngles = new Vector3(0, startPoint.PlaneAngle, 0);
        startNewPhase(SpellPhase.WindUp);
        m_postition = new CoursePosition(startPoint);
        m_targetGridOffset = targetGridoffset;
        m_range = range;
    }

    public SpellTemplate SpellTemplate { get { return m_spellTemplate; } set { m_spellTemplate = value; } }

    /// <summary>
    /// Removes or carries over the previous phase's components, resets phase progress, spawns the
    /// new phase's components and plays its sound. m_phase is assigned only at the end, so each new
    /// component's first update is given newPhase explicitly.
    /// </summary>
    internal void startNewPhase(SpellPhase newPhase) {
        switch (newPhase) {
            case SpellPhase.WindUp:
                Common.logDebug("starting windup");
                for (int i = 0; i < m_spellTemplate.WindupComponents.Count; i++) {
                    SpellComponent sc = new SpellComponent(m_game.m_fairyTemplate, m_spellRoot, m_spellTemplate.WindupComponents[i]);
                    // At construction m_phaseProgress is still 0, so this first update snaps any
                    // component whose bone was found onto that bone at once.
                    sc.update(m_phaseProgress, newPhase);
                    m_components.Add(sc); 
                }
                m_phaseProgress = 0;
                // The voice clip is loaded by a path built from the fairy's name and the spell id,
                // and played on the game's player speech source. It is skipped for repeat casts or
                // when sound effects are off.
                if (AudioManager.SFXOn && !m_repeatSpell) {
                    m_game.m_PlayerSpeech.clip = Resources.Load<AudioClip>("SoundFX/" + m_game.m_fairyTemplate.Name + "/" + m_game.m_fairyTemplate.Name + " Spell " + m_spellTemplate.Id);
                    m_game.m_PlayerSpeech.Play();
                }
                break;
            case SpellPhase.Projectile:
                Common.logDebug("starting projectile");
                // Runs backwards so RemoveAt does not skip entries. Components without
                // PersistToProjectileAs are destroyed, and those naming a different prefab are
                // swapped. Those naming their own prefab (the same loaded object) are kept
                // unchanged.
                for (int i = m_components.Count - 1; i >= 0; i--) {
                    SpellComponent sc = m_components[i];
                    if (sc.ComponentTemplate.PersistToProjectileAs == null) {
                        sc.Destroy();
                        sc = null;
                        m_components.RemoveAt(i);
                    } else if (sc.ComponentTemplate.PersistToProjectileAs != sc.ComponentTemplate.PrefabTemplate) {
                        sc.ReplaceWithProjectile();
                    }
                }
                // Resetting progress means persisted components now measure their start and end
                // times from the start of the projectile phase.
                m_phaseProgress = 0;
                for (int i = 0; i < m_spellTemplate.ProjectileComponents.Count; i++) {
                    SpellComponent sc = new SpellComponent(m_game.m_fairyTemplate, m_spellRoot, m_spellTemplate.ProjectileComponents[i]);
                    sc.update(m_phaseProgress, newPhase);
                    m_components.Add(sc); 
                }
                if (AudioManager.SFXOn) {
                    m_audioSource.clip = Resources.Load<AudioClip>("SoundFX/General/Spell Fire");
                    m_audioSource.Play();
                }
                break;
            case SpellPhase.Impact:
                // Only components flagged PersistToImpact survive into the impact phase.
                for (int i = m_components.Count - 1; i >= 0; i--) {
                    if (!m_components[i].ComponentTemplate.PersistToImpact) {
                        m_components[i].Destroy();
                        m_components.RemoveAt(i);
                    } 
                }
                m_phaseProgress = 0;
                for (int i = 0; i < m_spellTemplate.ImpactComponents.Count; i++) {
                    SpellComponent sc = new SpellComponent(m_game.m_fairyTemplate, m_spellRoot,  m_spellTemplate.ImpactComponents[i]);
                    sc.update(m_phaseProgress, newPhase);
                    m_components.Add(sc);
                    // Impact pieces are placed at the target's x and y, slightly toward negative
                    // z, after their first update.
                    sc.ComponentRoot.transform.localPosition = new Vector3(m_targetGridOffset.x, m_targetGridOffset.y, -0.2f); 
                }
                if (AudioManager.SFXOn) {
                    m_audioSource.clip = Resources.Load<AudioClip>("SoundFX/General/Spell Impact");
                    m_audioSource.Play();
                }
                break;
        }
        m_phase = newPhase;
    }

    /// <summary>
    /// Advances the spell by one frame and returns false once it has finished and its root is
    /// destroyed; the caller should then drop it.
    /// </summary>
    internal bool update(CoursePosition casterPos, Level level) {
        m_phaseProgress += Time.deltaTime;
        switch (m_phase) {
            case SpellPhase.WindUp:
                // When wind-up time runs out, the spell's course position restarts from the
                // caster's current position. The projectile therefore leaves from where the caster
                // is now, not from where the cast began.
                if (m_phaseProgress > m_spellTemplate.WindUpLength) {
                    m_postition = new CoursePosition(casterPos);
                    m_spellRoot.transform.position = casterPos.PlanePosition;
                    m_spellRoot.transform.localEulerAngles = new Vector3(0, casterPos.PlaneAngle, 0);
                    startNewPhase(SpellPhase.Projectile);
                } else {
                    // Reaching a portal ends the spell during wind-up too.
                    if (level.updateCourseSection(m_postition) == TrackPath.UpdateState.ReachedPortal) {
                        GameObject.Destroy(m_spellRoot);
                        return false;
                    }
                    for (int i = m_components.Count - 1; i >= 0; i--) {
                        if (!m_components[i].update(m_phaseProgress, m_phase)) {
                            m_components.RemoveAt(i);
                        }
                    }
                    m_spellRoot.transform.position = casterPos.PlanePosition;
                    m_spellRoot.transform.localEulerAngles = new Vector3(0, casterPos.PlaneAngle, 0);
                }
                break;
            case SpellPhase.Projectile:
                // Distance is ProjectileSpeed times frame time, and it is added to course progress
                // and taken from the remaining steering range.
                float distance = Time.deltaTime * m_spellTemplate.ProjectileSpeed;
                m_postition.TotalProgress += distance;
                m_range -= distance;
                // The projectile also ends once it is more than 145 units of progress ahead of the
                // caster.
                if (level.updateCourseSection(m_postition) == TrackPath.UpdateState.ReachedPortal || m_postition.TotalProgress - casterPos.TotalProgress > 145) {
                    GameObject.Destroy(m_spellRoot);
                    return false;
                }
                m_spellRoot.transform.position = m_postition.PlanePosition;
                m_spellRoot.transform.localEulerAngles = new Vector3(0, m_postition.PlaneAngle, 0);
                for (int i = m_components.Count - 1; i >= 0; i--) {
                    if (!m_components[i].update(m_phaseProgress, m_phase)) {
                        m_components.RemoveAt(i);
                    } else if (m_range > 0) {
                        // Fraction of the remaining sideways offset to close this frame, computed
                        // after range was reduced. Example: range 22 and distance 2 leave range
                        // 20, so amount is 0.1, and raised to the 0.9 power that gives about
                        // 0.126. Once the remaining range is no more than the distance, amount is
                        // 1 and components jump onto the target offset. When range reaches zero,
                        // steering stops.
                        float amount = distance / m_range;
                        if (amount > 1) {
                            amount = 1;
                        }
                        m_components[i].adjustRoot(Mathf.Pow(amount, 0.9f), m_targetGridOffset);
                    }
                }
                break;
            case SpellPhase.Impact:
                // Impact ends after ImpactLength seconds, measured from the start of the impact
                // phase.
                if (m_phaseProgress > m_spellTemplate.ImpactLength) {
                    GameObject.Destroy(m_spellRoot);
                    return false;
                } else {
                    for (int i = m_components.Count - 1; i >= 0; i--) {
                        if (!m_components[i].update(m_phaseProgress, m_phase)) {
                            m_components.RemoveAt(i);
                        }
                    }
                }
                break;
        }
       return true;
    }

    /// <summary>
    /// Jumps straight to Impact from whatever phase is running.
    /// </summary>
    internal void explode() {
        startNewPhase(SpellPhase.Impact);
    }

    /// <summary>
    /// Compares against each component's current prefab instance, so after ReplaceWithProjectile
    /// only the replacement matches, and never the root.
    /// </summary>
    internal bool MatchGameObject(GameObject gameObj) {
        for (int i = 0; i < m_components.Count; i++) {
            if (m_components[i].Prefab == gameObj) {
                return true;
            }
        }
        return false;
    }
}

/// <summary>
/// Parsed settings for one spell component. Prefabs load from a folder named after the fairy last
/// selected in the saved game state, so that state must be set before parsing.
/// </summary>
public class SpellTemplateComponent {
    public SpellPhase m_spellPhase;
    float m_startTime;
    /// <summary>
    /// Without startTime or endTime, a component shows from progress 0 and lasts until progress
    /// 1000.
    /// </summary>
    float m_endTime = 1000;
    GameObject m_persistToProjectileAs;
    bool m_persistToImpact;
    string m_bone1 = String.Empty;
    GameObject m_prefabTemplate;
    public SpellTemplateComponent(JSONObject definition) {
        m_spellPhase = (SpellPhase)(int)definition.GetNumber("phase");
        string prefab = definition.GetString("Prefab");
        m_prefabTemplate = Resources.Load<GameObject>("Spells/" + Common.FairyTemplateManager.getTemplate(SavedGameState.LastSelectedFairy).Name + "/" + prefab);
        if (definition.ContainsKey("startTime")) {
            m_startTime = (float)definition.GetNumber("startTime");
        }
        if (definition.ContainsKey("endTime")) {
            m_endTime = (float)definition.GetNumber("endTime");
        }
        if (definition.ContainsKey("bone1")) {
            m_bone1 = definition.GetString("bone1");
        }
        if (definition.ContainsKey("persistToProjectileAs")) {
            string ptpa = definition.GetString("persistToProjectileAs");
            // Naming the same prefab reuses the object already loaded, which makes
            // Spell.startNewPhase keep the component instead of replacing it.
            if (ptpa.Equals(prefab)) {
                m_persistToProjectileAs = m_prefabTemplate;
            } else {
                string toLoad = "Spells/" + Common.FairyTemplateManager.getTemplate(SavedGameState.LastSelectedFairy).Name + "/" + ptpa;
                m_persistToProjectileAs = Resources.Load<GameObject>(toLoad);
            }
        }
        if (definition.ContainsKey("persistToImpact")) {
            // Only the exact string "Y" turns persistence on; any other value leaves it false.
            m_persistToImpact = definition.GetString("persistToImpact") == "Y";
        }
    }

    public GameObject PersistToProjectileAs { get { return m_persistToProjectileAs; } set { m_persistToProjectileAs = value; } }
    public bool PersistToImpact { get { return m_persistToImpact; } set { m_persistToImpact = value; } }
    public float StartTime { get { return m_startTime; } set { m_startTime = value; } }
    public float EndTime { get { return m_endTime; } set { m_endTime = value; } }
    public GameObject PrefabTemplate { get { return m_prefabTemplate; } set { m_prefabTemplate = value; } }
    public string Bone1 { get { return m_bone1; } set { m_bone1 = value; } }
}
/// <summary>
/// Spell-level settings. Components are sorted into wind-up, projectile and impact lists by their
/// phase, and a phase value outside those three is dropped.
/// </summary>
public class SpellTemplate {
    int m_id;
    float m_windUpLength;
    float m_impactLength;
    float m_projectileSpeed;
    List<SpellTemplateComponent> m_windupComponents = new List<SpellTemplateComponent>();
    List<SpellTemplateComponent> m_projectileComponents = new List<SpellTemplateComponent>();
    List<SpellTemplateComponent> m_impactComponents = new List<SpellTemplateComponent>();
    /// <summary>
    /// Unlike the component's bone1, which defaults to String.Empty, this stays null when the key
    /// is absent.
    /// </summary>
    string m_bone1;
    public SpellTemplate(JSONObject definition) {
        m_id = (int)definition.GetNumber("spell_id");
        m_windUpLength = (float)definition.GetNumber("windUpLength");
        m_impactLength = (float)definition.GetNumber("impactLength");
        m_projectileSpeed = (float)definition.GetNumber("projectile speed");
        JSONArray componentsArray = definition.GetArray("Components");
        if (definition.ContainsKey("bone1")) {
            m_bone1 = definition.GetString("bone1");
        }
        for (int i = 0; i < componentsArray.Length; i++) {
            SpellTemplateComponent comp = new SpellTemplateComponent(componentsArray[i].Obj);
            switch (comp.m_spellPhase) {
                case SpellPhase.WindUp:
                    m_windupComponents.Add(comp);
                    break;
                case SpellPhase.Projectile:
                    m_projectileComponents.Add(comp);
                    break;
                case SpellPhase.Impact:
                    m_impactComponents.Add(comp);
                    break;
            }
        }
    }

    public List<SpellTemplateComponent> WindupComponents { get { return m_windupComponents; } set { m_windupComponents = value; } }
    public List<SpellTemplateComponent> ProjectileComponents { get { return m_projectileComponents; } set { m_projectileComponents = value; } }
    public List<SpellTemplateComponent> ImpactComponents { get { return m_impactComponents; } set { m_impactComponents = value; } }
    public float WindUpLength { get { return m_windUpLength; } set { m_windUpLength = value; } }
    public float ImpactLength { get { return m_impactLength; } set { m_impactLength = value; } }
    public string Bone1 { get { return m_bone1; } set { m_bone1 = value; } }
    public float ProjectileSpeed { get { return m_projectileSpeed; } set { m_projectileSpeed = value; } }
    public int Id { get { return m_id; } set { m_id = value; } }
}
