/*
 * Models one piece of track: a root GameObject holding an instance of its template's prefab plus
 * an array of slices placed along the piece. Setting SectionTemplate rebuilds the prefab instance,
 * gathers its Detail and HighDetail tagged children and resizes the slice array; the constructors
 * and Overwrite rely on that setter to create the root first. reParent then chains sections end to
 * end, giving each its world pose and its start distance along the track, which the slices' track
 * offsets, findTarget and the character plane helpers build on. Each frame, update shows or hides
 * detail by distance from the player and updates the slices.
 */
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class Section
{
    private bool m_expanded = false;
    private Slice[] m_slices;
    private SectionTemplate m_sectionTemplate;
    public GameObject m_gameObject;
    private GameObject m_sectionObject;
    /// <summary>
    /// Distance along the track at which this section begins; reParent sets it from the parent's
    /// start plus the parent's length.
    /// </summary>
    private float m_sectionStart;


    private List<GameObject> m_detailObjects;
    private List<GameObject> m_highDetailObjects;
    /// <summary>
    /// True while the tagged objects are switched off; update uses these flags to act only when the
    /// visible state changes.
    /// </summary>
    private bool m_hidingDetail = false;
    private bool m_hidingHighDetail = false;

    public Section(SectionTemplate sectionTemplate)
    {
        // The setter creates m_gameObject, so the slices below already have a root to attach to.
        SectionTemplate = sectionTemplate;
        m_slices = new Slice[sectionTemplate.m_numSlices];
        for (int i = 0; i < sectionTemplate.m_numSlices; i++)
        {
            // Slices sit at the midpoints of equal parts of the piece: with 4 slices, per is
            // 0.125, 0.375, 0.625 and 0.875.
            float per = (i + 0.5f) / m_slices.Length;
            m_slices[i] = new Slice(i, m_gameObject, SectionTemplate.getPos(per), SectionTemplate.getYAngle(per));
        }
    }

    public Section(JSONObject sectionDef, FairyTemplate fairyTemplate, string name)
    {
        int templateID = (int)sectionDef.GetNumber("sectionTemplate");
        SectionTemplate = Common.SectionTemplatesManager.getTemplate(templateID);
        // m_gameObject exists at this point because the SectionTemplate setter above created it.
        m_gameObject.name = name;

        m_slices = new Slice[SectionTemplate.m_numSlices];
        JSONArray array = sectionDef.GetArray("slices");
        for (int i = 0; i < SectionTemplate.m_numSlices; i++)
        {
            float per = (i + 0.5f) / m_slices.Length;
            // Template slices with no entry in the data stay null; extra entries in the data are
            // ignored.
            if (i < array.Length)
            {
                m_slices[i] = new Slice(i, array[i].Obj, m_gameObject, SectionTemplate.getPos(per), SectionTemplate.getYAngle(per), fairyTemplate);
            }
        }

    }


    private bool m_active = false;
    public bool Active
    {
        set
        {
            // Only a change of value touches the GameObject.
            if (value != m_active)
            {
                m_gameObject.SetActive(value);
                m_active = value;
            }
        }
        get
        {
            return m_active;
        }
    }

    public float SectionStart
    {
        set { m_sectionStart = value; }
        get { return m_sectionStart; }
    }

    public Slice[] Slices
    {
        get { return m_slices; }
        set { m_slices = value; }
    }

    public bool Expanded
    {
        get { return m_expanded; }
        set { m_expanded = value; }
    }

    public SectionTemplate SectionTemplate
    {
        get { return m_sectionTemplate; }
        set
        {
            if (m_gameObject == null)
            {
                m_gameObject = new GameObject();
            }
            // Changing template replaces the previous prefab instance on the same root.
            if (m_sectionObject != null)
            {
                GameObject.DestroyImmediate(m_sectionObject);
            }
            m_sectionObject = GameObject.Instantiate(value.GameObjectMaster) as GameObject;
            m_sectionObject.transform.localEulerAngles = value.GameObjectMaster.transform.localEulerAngles;
            m_sectionObject.transform.parent = m_gameObject.transform;
            m_sectionObject.transform.localPosition = new Vector3(0, 0, 0);

            // Tagged children that update switches on and off by distance.
            m_detailObjects = Common.FindObjectsWithTag(m_sectionObject, "Detail");
            m_highDetailObjects = Common.FindObjectsWithTag(m_sectionObject, "HighDetail");

            m_sectionTemplate = value;

            // A template with more slices gets a fresh array; one with fewer keeps the first
            // slices and destroys the extra ones.
            if (m_slices == null || m_slices.Length < m_sectionTemplate.m_numSlices)
            {
                m_slices = new Slice[m_sectionTemplate.m_numSlices];
            }
            else if (m_slices.Length > m_sectionTemplate.m_numSlices)
            {
                for (int i = m_sectionTemplate.m_numSlices; i < m_slices.Length; i++)
                {
                    if (m_slices[i] != null) m_slices[i].destroyObjects();
                }
                System.Array.Resize(ref m_slices, m_sectionTemplate.m_numSlices);
            }
        }
    }

    /// <summary>
    /// Fills empty slots with new slices and moves existing ones onto the current template's curve,
    /// for use after the template has changed.
    /// </summary>
    public void updateSliceLocations()
    {
        for (int i = 0; i < m_sectionTemplate.m_numSlices; i++)
        {
            float per = (i + 0.5f) / m_slices.Length;
            if (m_slices[i] == null)
            {
                m_slices[i] = new Slice(i, m_gameObject, SectionTemplate.getPos(per), SectionTemplate.getYAngle(per));
            }
            else
            {
                m_slices[i].updateRootPosition(SectionTemplate.getPos(per), SectionTemplate.getYAngle(per));
            }
        }

    }


    // Code used in the editor

    public void Overwrite(JSONObject sectionDef)
    {

        int templateID = (int)sectionDef.GetNumber("sectionTemplate");


        // Destroying the root and nulling the fields makes the setter below build a fresh root,
        // a fresh prefab instance and a fresh slice array.
        GameObject.DestroyImmediate(m_gameObject);
        m_sectionObject = null;
        m_gameObject = null;
        m_slices = null;

        SectionTemplate = Common.SectionTemplatesManager.getTemplate(templateID);

        JSONArray array = sectionDef.GetArray("slices");
        // Slices missing from the data are left null, and entries beyond the template's slices
        // are ignored, as in the constructor.
        for (int i = 0; i < array.Length && i < m_slices.Length; i++)
        {
            float per = (i + 0.5f) / m_slices.Length;
            m_slices[i] = new Slice(i, array[i].Obj, m_gameObject, SectionTemplate.getPos(per), SectionTemplate.getYAngle(per), null);
        }
    }

    // Update the position of the section in relation to an absolute object
    public void reParent(GameObject rootObject, Section parentSection, string name)
    {
        m_gameObject.name = name;
        // A section with no parent is the start of the track: it sits at the world origin facing
        // along z, with a start distance of 0.
        if (parentSection == null)
        {
            m_gameObject.transform.parent = rootObject.transform;
            m_gameObject.transform.position = new Vector3(0, 0, 0);
            m_gameObject.transform.localEulerAngles = new Vector3(0, 0);
            m_sectionStart = 0.0f;
        }
        else
        {
            m_gameObject.transform.parent = rootObject.transform;
            float startAngle = parentSection.m_gameObject.transform.localEulerAngles.y;
            float endAngle = startAngle + parentSection.SectionTemplate.m_angleOffset;
            float midAngle = startAngle + parentSection.SectionTemplate.m_angleOffset / 2;
            float dis = parentSection.SectionTemplate.SegmentLength;
            // Track distance is measured along the arc (m_length), not along the chord.
            m_sectionStart = parentSection.SectionStart + parentSection.SectionTemplate.m_length;

            // The chord from a bend's start to its end points along the bend's mid angle and is
            // SegmentLength long, so this step lands on the parent's end; a parent at 0° with a
            // 90° offset gives a 45° step, and this section faces 90°.
            Vector3 pos = new Vector3(Mathf.Sin(midAngle * Mathf.PI / 180), 0, Mathf.Cos(midAngle * Mathf.PI / 180)) * dis;

            m_gameObject.transform.position = parentSection.m_gameObject.transform.position + pos;
            m_gameObject.transform.localEulerAngles = new Vector3(0, endAngle);
            m_sectionObject.transform.localEulerAngles = Vector3.zero;
        }

        for (int i = 0; i < m_slices.Length; i++)
        {
            // Midpoint of slice i in track units: length 20 with 4 slices gives 2.5, 7.5, 12.5 and
            // 17.5, each then shifted by m_sectionStart.
            float per = (i + 0.5f) / m_slices.Length * m_sectionTemplate.m_length;
            if (m_slices[i] != null) m_slices[i].TrackOffset = per + m_sectionStart;
        }

        // A reparented section is always made active, and m_active is synced so the Active setter
        // sees the real state.
        m_gameObject.SetActive(true);
        m_active = true;

    }

    public JSONValue getJSON()
    {
        JSONObject esect = new JSONObject();
        esect.Add("sectionTemplate", (double)m_sectionTemplate.m_id);
        JSONArray eslices = new JSONArray();
        // Null slices are skipped, so a slice after a gap lands one index earlier when the data is
        // read back.
        for (int i = 0; i < m_slices.Length; i++)
        {
            if (m_slices[i] != null) eslices.Add(m_slices[i].getJSON());
        }
        esect.Add("slices", eslices);
        return esect;
    }


    internal Vector3 getCharacterPlanePos(float relPos)
    {
        // relPos is a distance into this section; dividing by the length gives the template's
        // fraction, whose local point is turned by the root's rotation and moved to the root's
        // position.
        return m_gameObject.transform.position + m_gameObject.transform.rotation * SectionTemplate.getPos(relPos / SectionTemplate.m_length);
    }

    internal float getCharacterPlaneAngle(float relPos)
    {
        return m_gameObject.transform.localEulerAngles.y + SectionTemplate.getYAngle(relPos / SectionTemplate.m_length);
    }

    internal void update(float playerprogress, float gameTime, float nonPausingGameTime, int distanceFromPlayer, bool hideHighDetail)
    {
        // Detail hides once the section is two or more sections from the player and reappears at
        // one or zero; hiding detail also hides high detail.
        if (!m_hidingDetail && distanceFromPlayer > 1)
        {
            m_hidingDetail = true;
            for (int i = 0; i < m_detailObjects.Count; i++)
            {
                m_detailObjects[i].SetActive(false);
            }
            if (!m_hidingHighDetail)
                for (int i = 0; i < m_highDetailObjects.Count; i++)
                {
                    m_highDetailObjects[i].SetActive(false);
                }

        }
        else if (m_hidingDetail && distanceFromPlayer < 2)
        {
            m_hidingDetail = false;
            for (int i = 0; i < m_detailObjects.Count; i++)
            {
                m_detailObjects[i].SetActive(true);
            }
        }

        // Hide high detail in the boss fights and if low FPS
        if (!m_hidingHighDetail)
        {
            // High detail also hides whenever the caller asks, and returns only when the section
            // is close and the caller no longer asks.
            if (hideHighDetail || distanceFromPlayer > 1)
            {
                for (int i = 0; i < m_highDetailObjects.Count; i++)
                {
                    m_highDetailObjects[i].SetActive(false);
                }
                m_hidingHighDetail = true;
            }
        }
        else if (m_hidingHighDetail && !hideHighDetail && distanceFromPlayer < 2)
        {
            for (int i = 0; i < m_highDetailObjects.Count; i++)
            {
                m_highDetailObjects[i].SetActive(true);
                m_hidingHighDetail = false;
            }
        }
        // Update contents;

        for (int i = 0; i < m_slices.Length; i++)
        {
            if (m_slices[i] != null)
            {
                m_slices[i].update(playerprogress, gameTime, nonPausingGameTime);
            }
        }
    }


    internal void reset()
    {
        for (int i = 0; i < m_slices.Length; i++)
        {
            if (m_slices[i] != null)
            {
                m_slices[i].reset();
            }
        }
    }

    internal InteractiveObject findTarget(float playerProgress, int playerSlot)
    {
        // should either be the start or the section.
        if (playerProgress - m_sectionStart < m_sectionTemplate.m_length)
        {
            float relProgress = (playerProgress - m_sectionStart) / m_sectionTemplate.m_length;

            // Find the first object on the focussed slot;
            for (int i = 0; i < m_slices.Length; i++)
            {
                float per = (i + 0.5f) / m_slices.Length;
                if (per > relProgress && m_slices[i] != null && m_slices[i].Active)
                {
                    InteractiveObject ob = m_slices[i].findTarget(playerSlot);
                    if (ob != null)
                        return ob;
                }
            }
        }
        return null;
    }

    internal List<GameObject> getStaticList()
    {
        List<GameObject> result = new List<GameObject>();
        for (int i = 0; i < m_slices.Length; i++)
        {
            if (m_slices[i] != null)
                result.AddRange(m_slices[i].getStaticList());
        }
        // The prefab instance is added last, after every slice's objects.
        result.Add(m_sectionObject);
        return result;
    }
}
