using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;

/// <summary>
/// One course through a level: its sections placed end to end under a root object in
/// GameController/track. PathID is the path's index in Level.Paths.
/// </summary>
public class TrackPath
{
    public enum UpdateState
    {
        Normal,
        // The player is inside the EndGame section.
        Finished,
        // The player is past the portal or the end of the path.
        ReachedPortal
    }

    private int m_pathID;
    public int PathID
    {
        get { return m_pathID; }
        set { m_pathID = value; }
    }

    private bool m_bossBattle;
    public bool BossBattle
    {
        get { return m_bossBattle; }
        set { m_bossBattle = value; }
    }

    private List<Section> m_sections = new List<Section>();
    public List<Section> Sections
    {
        get { return m_sections; }
    }

    private GameObject m_root;
    public GameObject Root
    {
        get { return m_root; }
    }

    public TrackPath(int pathID)
    {
        m_pathID = pathID;
        createRoot();
    }

    public TrackPath(JSONObject definition, FairyTemplate fairyTemplate)
    {
        m_pathID = (int)definition.GetNumber("pathID");
        m_bossBattle = definition.GetBoolean("bossBattle");
        createRoot();

        JSONArray arr_sections = definition.GetArray("sections");
        for (int i = 0; i < arr_sections.Length; i++)
        {
            // Game.FoundCollision reads "path,section" after the 8 characters of "section ".
            string name = "section " + m_pathID + "," + i;
            Section section = new Section(arr_sections[i].Obj, fairyTemplate, name);
            section.reParent(m_root, i == 0 ? null : m_sections[i - 1], name);
            m_sections.Add(section);
        }
    }

    private void createRoot()
    {
        m_root = new GameObject("path " + m_pathID);
        m_root.transform.parent = GameObject.Find("GameController/track").transform;
        m_root.transform.localPosition = Vector3.zero;
    }

    public JSONValue getJSON()
    {
        JSONObject result = new JSONObject();
        result.Add("pathID", (double)m_pathID);
        result.Add("bossBattle", m_bossBattle);
        JSONArray arr_sections = new JSONArray();
        for (int i = 0; i < m_sections.Count; i++)
        {
            arr_sections.Add(m_sections[i].getJSON());
        }
        result.Add("sections", arr_sections);
        return result;
    }

    internal void reset()
    {
        for (int i = 0; i < m_sections.Count; i++)
        {
            m_sections[i].reset();
        }
    }

    internal List<GameObject> getStaticList()
    {
        List<GameObject> result = new List<GameObject>();
        for (int i = 0; i < m_sections.Count; i++)
        {
            result.AddRange(m_sections[i].getStaticList());
        }
        return result;
    }

    internal UpdateState updateCourseSection(CoursePosition coursePos)
    {
        return updateCourseSection(coursePos, false);
    }

    /// <summary>
    /// Moves the position on to the section holding its total progress, searching from the current
    /// section (or from the first when recalculate is set), and places the character plane there.
    /// </summary>
    internal UpdateState updateCourseSection(CoursePosition coursePos, bool recalculate)
    {
        if (m_sections.Count == 0)
        {
            return UpdateState.ReachedPortal;
        }
        int id = recalculate ? 0 : Mathf.Clamp(coursePos.CurrentSectionID, 0, m_sections.Count - 1);
        float progress = coursePos.TotalProgress;
        while (id < m_sections.Count - 1 && progress >= m_sections[id + 1].SectionStart)
        {
            id++;
        }
        Section section = m_sections[id];
        float relPos = progress - section.SectionStart;
        coursePos.CurrentSectionID = id;
        coursePos.CurrentSectionStart = section.SectionStart;
        coursePos.PlanePosition = section.getCharacterPlanePos(relPos);
        coursePos.PlaneAngle = section.getCharacterPlaneAngle(relPos);

        if (section.SectionTemplate.Section_Type != SectionTemplate.SectionType.EndGame)
        {
            return relPos >= section.SectionTemplate.m_length ? UpdateState.ReachedPortal : UpdateState.Normal;
        }
        // The portal stands in the end piece; without one the end of the piece counts.
        float portalAt = section.SectionTemplate.m_length;
        GameObject portal = Common.Find(section.m_gameObject, "Portal_InGame");
        if (portal != null && portal.transform.localPosition.z > 0.0f)
        {
            portalAt = Mathf.Min(portalAt, portal.transform.localPosition.z);
        }
        return relPos >= portalAt ? UpdateState.ReachedPortal : UpdateState.Finished;
    }
}
