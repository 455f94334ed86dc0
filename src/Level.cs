/*
 * Holds one level as a list of track paths plus three challenge slots, and moves it to and from
 * JSON. loadJSON builds each TrackPath from the "paths" array and reads the challenges when they
 * are present. getJSON writes the same shape back, and save writes that text to a per-level file
 * under the project's Resources folder. During play, updateCourseSection and reset pass straight
 * through to the paths, using the position's current path ID as a list index, so a path's ID has
 * to match its place in m_paths. calcStats walks paths, sections, slices and slot objects to total
 * the level's counts.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;
using Boomlagoon.JSON;


public class Level
{
    private int m_levelno;
    public int Levelno
    {
        get { return m_levelno; }
        set { m_levelno = value; }
    }

    /// <summary>
    /// Index 0 is the main path; getBossPath skips it, so only later paths can mark a boss battle.
    /// </summary>
    private List<TrackPath> m_paths = new List<TrackPath>();
    // For the editor!
    public List<TrackPath> Paths
    {
        get { return m_paths; }
        set { m_paths = value; }
    }
    private string m_name;
    public string Name
    {
        get { return m_name; }
    }

    /// <summary>
    /// Always three slots, filled with the None template by the constructor; getJSON reads every
    /// slot, so none may be left null.
    /// </summary>
    private ChallengeTemplate[] m_challenges = new ChallengeTemplate[3];
    public ChallengeTemplate[] Challenges
    {
        get { return m_challenges; }
        set { m_challenges = value; }
    }
    /// <summary>
    /// Each parameter pairs by index with the template in m_challenges.
    /// </summary>
    private int[] m_challengeParam = new int[3];
    public int[] ChallengeParam
    {
        get { return m_challengeParam; }
        set { m_challengeParam = value; }
    }


    private int m_numSections;
    public int NumSections
    {
        get { return m_numSections; }
    }

    private int m_numSlices;
    public int NumSlices
    {
        get { return m_numSlices; }
        set { m_numSlices = value; }
    }

    private int m_totalLength;
    public int TotalLength
    {
        get { return m_totalLength; }
    }

    // Stats
    private int m_totalGems;
    public int TotalGems
    {
        get { return m_totalGems; }
    }

    private int m_totalHazards;
    public int TotalHazards
    {
        get { return m_totalHazards; }
    }

    private float m_totalDifficulty;
    public float TotalDifficulty
    {
        get { return m_totalDifficulty; }
    }

    /// <summary>
    /// Count of slot objects per IOTemplate.IOType, indexed by the enum's int value; null until
    /// calcStats first runs, and sized for 15 type values.
    /// </summary>
    private int[] m_buckets;
    public int[] Buckets
    {
        get { return m_buckets; }
    }
    // construction

    // create an empty level in the editor
    public Level(int levelno, string name)
    {
        m_levelno = levelno;
        m_name = name;
        for (int i = 0; i < 3; i++)
        {
            m_challenges[i] = Common.ChallengeTemplatesManager.getTemplate(ChallengeTemplate.LevelChallenge.None);
        }
    }

    internal bool HasBossBattle
    {
        get
        {
            return getBossPath() != -1;
        }
    }


    public void loadJSON(JSONObject definition, FairyTemplate fairyTemplate)
    {
        JSONArray arr_paths = definition.GetArray("paths");
        for (int i = 0; i < arr_paths.Length; i++)
        {
            JSONObject obj = arr_paths[i].Obj;
            TrackPath ctrack = new TrackPath(obj, fairyTemplate);
            m_paths.Add(ctrack);
        }
        // Without a challenges key the slots keep their current templates; with one, the array
        // must hold at least three entries, each with challenge_id and challenge_param.
        if (definition.ContainsKey("challenges"))
        {
            JSONArray arr_challenges = definition.GetArray("challenges");
            for (int i = 0; i < 3; i++)
            {
                // challenge_id is read as a number and cast to the LevelChallenge enum to look up
                // the shared template.
                m_challenges[i] = Common.ChallengeTemplatesManager.getTemplate((ChallengeTemplate.LevelChallenge)(int)arr_challenges[i].Obj.GetNumber("challenge_id"));
                m_challengeParam[i] = (int)arr_challenges[i].Obj.GetNumber("challenge_param");
            }
        }
    }

    public JSONObject getJSON()
    {
        JSONObject result = new JSONObject();
        JSONArray JSON_paths = new JSONArray();
        for (int i = 0; i < m_paths.Count; i++)
        {
            JSON_paths.Add(m_paths[i].getJSON());
        }
        result.Add("paths", JSON_paths);

        JSONArray JSON_challenges = new JSONArray();
        // All three slots are written even when they hold None, so saved files always carry a
        // challenges array for loadJSON.
        for (int i = 0; i < 3; i++)
        {
            JSONObject JSON_challenge = new JSONObject();
            JSON_challenge.Add("challenge_id", (double)m_challenges[i].Challenge_id);
            JSON_challenge.Add("challenge_param", (double)m_challengeParam[i]);

            JSON_challenges.Add(JSON_challenge);
        }
        result.Add("challenges", JSON_challenges);

        return result;
    }

    public void save()
    {
        JSONObject JSONLevel = getJSON();
        if (JSONLevel != null && JSONLevel.ToString().Length > 0)
        {
            // Overwrites rather than appends; level 3, for example, goes to
            // Resources/levels/level3.txt under Application.dataPath.
            using (StreamWriter outfile = new StreamWriter(Application.dataPath + "/Resources/levels/level" + m_levelno + ".txt" , false))
            {
                outfile.Write(JSONLevel.ToString());
            }
        }
    }

    // add a subpath to the level (i.e. random tree in the middle)
    public void AddPath()
    {
        // The new path's ID is its index in m_paths, which keeps the ID-as-index lookups in
        // updateCourseSection working.
        m_paths.Add(new TrackPath(m_paths.Count));
    }

    internal TrackPath.UpdateState updateCourseSection(CoursePosition coursePos, bool recalculate)
    {
        // CurrentPathID is used directly as the list index into m_paths.
        return m_paths[coursePos.CurrentPathID].updateCourseSection(coursePos, recalculate);
    }

    internal TrackPath.UpdateState updateCourseSection(CoursePosition coursePos)
    {
        return m_paths[coursePos.CurrentPathID].updateCourseSection(coursePos);
    }

    public void clearPaths()
    {
        m_paths.Clear();
    }

    internal void reset()
    {
        for (int i = 0; i < m_paths.Count; i++)
        {
            m_paths[i].reset();
        }
    }

    public void ClonePath(int oldPathID)
    {

        TrackPath oldPath = m_paths[oldPathID];
        // Round-tripping through JSON gives the copy its own sections and slices instead of
        // sharing the old path's; no fairy template is passed for the copy.
        TrackPath newPath = new TrackPath(oldPath.getJSON().Obj, null);
        // Same ID-as-index rule as AddPath: the copy's ID is the slot it is about to take.
        newPath.PathID = m_paths.Count;

        m_paths.Add(newPath);
    }

    public void calcStats()
    {
        m_numSections = 0;
        m_numSlices = 0;
        m_totalHazards = 0;
        m_totalLength = 0;
        m_totalGems = 0;
        m_totalDifficulty = 0.0f;
        // Every total restarts from zero on each call, so calling again after edits gives fresh
        // numbers rather than adding to old ones.
        m_buckets = new int[15];

        for (int i = 0; i < m_paths.Count; i++)
        {
            TrackPath curPath = m_paths[i];
            m_numSections += curPath.Sections.Count;
            for (int j = 0; j < curPath.Sections.Count; j++)
            {
                Section curSection = curPath.Sections[j];
                m_numSlices += curSection.Slices.Length;
                // Start and end pieces still add their sections, slices and objects, but no
                // length.
                if (curSection.SectionTemplate.Section_Type != SectionTemplate.SectionType.StartGame && curSection.SectionTemplate.Section_Type != SectionTemplate.SectionType.EndGame)
                {
                    m_totalLength += curSection.SectionTemplate.m_length;
                }

                for (int k = 0; k < curSection.Slices.Length; k++)
                {
                    Slice curSlice = curSection.Slices[k];

                    // Gems are counted per slice: a slice holding two gems adds one to
                    // m_totalGems, while hazards below count each object.
                    bool containsGem = false;
                    for (int l = 0; l < Common.NUM_INTERACTIVE_SLOTS; l++)
                    {
                        if (curSlice != null && curSlice.InteractiveObjects[l] != null && curSlice.InteractiveObjects[l].InteractiveObjectTemplate != null)
                        {
                            m_buckets[(int)curSlice.InteractiveObjects[l].InteractiveObjectTemplate.ObjectType]++;
                            switch (curSlice.InteractiveObjects[l].InteractiveObjectTemplate.ObjectType)
                            {
                                case IOTemplate.IOType.Gem:
                                    containsGem = true;
                                    break;
                                case IOTemplate.IOType.Rock:
                                case IOTemplate.IOType.Jellyfish:
                                case IOTemplate.IOType.Mutant:
                                case IOTemplate.IOType.Piranha:
                                    m_totalHazards++;
                                    break;
                            }
                            // Difficulty is summed for every filled slot, whatever its object
                            // type.
                            m_totalDifficulty += curSlice.InteractiveObjects[l].Difficulty;
                        }
                    }

                    if (containsGem)
                    {
                        m_totalGems++;
                    }
                }
            }
        }
    }

    internal List<GameObject> getStaticList()
    {
        List<GameObject> result = new List<GameObject>();
        for (int i = 0; i < m_paths.Count; i++)
        {
            if (m_paths[i] != null) result.AddRange(m_paths[i].getStaticList());
        }
        Common.logDebug("found " + result.Count);
        return result;
    }

    internal int getBossPath()
    {
        // Starts at 1, so the first path never counts; returns the index of the first later path
        // with BossBattle set, or -1.
        for (int i = 1; i < m_paths.Count; i++)
        {
            if (m_paths[i].BossBattle) return i;
        }
        return -1;
    }
}
