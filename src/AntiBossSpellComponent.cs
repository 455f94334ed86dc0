/*
 * Wraps one visual element of a spell: a root object under the spell root that holds an instance
 * of the template's prefab. The spell's phase clock controls its life through update. It stays
 * hidden until StartTime, and once EndTime has passed it destroys itself and reports false.
 * ReplaceWithProjectile swaps the instance but keeps the root. adjustRoot turns the root toward a
 * target offset and moves it part of the way there.
 */
using UnityEngine;

public class AntiBossSpellComponent
{
    /// <summary>
    /// Instance of the template prefab, or of its projectile replacement, parented under
    /// m_componentRoot.
    /// </summary>
    private GameObject m_prefab;
    private GameObject m_componentRoot;
    private SpellTemplateComponent m_componentTemplate;
    /// <summary>
    /// Whether the root has been shown, so update activates it only once.
    /// </summary>
    private bool m_active = false;

    public AntiBossSpellComponent (GameObject parent, SpellTemplateComponent componentTemplate)
    {
        m_componentRoot = new GameObject("Spell Component");
        m_componentRoot.transform.parent = parent.transform;
        // A zero local transform starts the component at the spell root's origin and orientation.
        m_componentRoot.transform.localEulerAngles = Vector3.zero;
        m_componentRoot.transform.localPosition = Vector3.zero;

        m_prefab = (GameObject) Object.Instantiate(componentTemplate.PrefabTemplate);
        m_prefab.transform.parent = m_componentRoot.transform;
        m_prefab.transform.localPosition = Vector3.zero;
        // Keeps the template prefab's own local rotation relative to the new root.
        m_prefab.transform.localEulerAngles = componentTemplate.PrefabTemplate.transform.localEulerAngles;

        m_componentTemplate = componentTemplate;

        // A positive StartTime hides the root until update sees the progress reach it; with
        // StartTime 0.5 it is hidden at 0.3 and shown from 0.5 on.
        if (componentTemplate.StartTime > 0.0f)
        {
            m_componentRoot.SetActive(false);
            m_active = false;
        }
        else
        {
            m_active = true;
        }
    }

    public GameObject Prefab
    {
        get { return m_prefab; }
        set { m_prefab = value; }
    }

    public GameObject ComponentRoot
    {
        get { return m_componentRoot; }
        set { m_componentRoot = value; }
    }

    public SpellTemplateComponent ComponentTemplate
    {
        get { return m_componentTemplate; }
        set { m_componentTemplate = value; }
    }

    internal void Destroy()
    {
        Object.Destroy(m_componentRoot);
    }

    /// <summary>
    /// The EndTime test comes first, so a component past its end is never activated; with EndTime
    /// 2, a progress of 2.01 destroys it.
    /// </summary>
    internal bool update(float phaseProgress, SpellPhase currentPhase)
    {
        if (phaseProgress > m_componentTemplate.EndTime)
        {
            Destroy();
            return false;
        }

        if (!m_active && phaseProgress >= m_componentTemplate.StartTime)
        {
            m_componentRoot.SetActive(true);
            m_active = true;
        }

        return true;
    }

    internal void adjustRoot(float percentage, Vector3 targetGridoffset)
    {
        // Offset from the root to targetGridoffset. Example: root at (0,0,0), target (4,2,0) and
        // percentage 0.25 move the root to (1,0.5,0).
        Vector3 target = targetGridoffset - m_componentRoot.transform.localPosition;
        target.z = 10.0f; // fake this so it doesn't get turned off
        m_componentRoot.transform.localEulerAngles = Quaternion.LookRotation(target).eulerAngles;
        // Clearing z keeps the move in the x-y plane; the forced z above only shapes the look
        // rotation.
        target.z = 0.0f;
        m_componentRoot.transform.localPosition += target * percentage;
    }

    internal void ReplaceWithProjectile()
    {
        // Only the old instance is destroyed; the new one lives under the same root and so keeps
        // its place and active state.
        Object.Destroy(m_prefab);
        m_prefab = (GameObject) Object.Instantiate(m_componentTemplate.PersistToProjectileAs, m_componentRoot.transform.position, m_componentTemplate.PersistToProjectileAs.transform.rotation);
        m_prefab.transform.parent = m_componentRoot.transform;
        m_prefab.transform.localPosition = Vector3.zero;
        m_prefab.transform.localEulerAngles = m_componentTemplate.PersistToProjectileAs.transform.localEulerAngles;
    }
}
