/*
 * Loads challenge definitions from a comma-separated text resource into ChallengeTemplate objects
 * and looks them up by challenge ID. ChallengeTemplatesManager reads the resource once in its
 * constructor and turns each line into one template, kept in file order. getTemplate and getIndex
 * then scan that list linearly. Each line holds six fields: numeric ID, label, parameter flag,
 * description, finished description and time flag.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class ChallengeTemplate 
{
    /// <summary>
    /// Each member's integer value is its position, starting from None = 0 and FinishLevel = 1. The
    /// text file stores these numbers, so inserting or reordering members changes which challenge
    /// every line maps to.
    /// </summary>
    public 				enum LevelChallenge
    {
        None,

        FinishLevel,
        FinishInTime,

        DoNotRevive,
        TakeNoDamage,

        UseSpells,
        UseNoSpells,
        UseFish,
        UseNoFish,

        CollectGems,
        CollectPickups,
        CollectNoPickups,
        
        SaveBollabies,

        DestroyMutants,
        DestroyNoMutants,
        DestroyJellyfish,
        DestroyNoJellyfish,
        DestroyPiranas,
        DestroyNoPiranas,

        DefeatBoss,
    };
    
    private             LevelChallenge  m_challenge_id;         
	private             string                  m_label;
    private             string                  m_description;
    private             string                  m_finishedDescription;
    private             bool                    m_isTime;
    private             bool                    m_hasParam;

    public ChallengeTemplate(string definition)
    {
        // The split is on every comma, so no field may contain a comma. A line with fewer than six
        // fields throws IndexOutOfRangeException, and a non-numeric first field makes int.Parse
        // throw, which aborts the manager's load.
        string[] values = definition.Split(',');
        
        m_challenge_id = (LevelChallenge) int.Parse(values[0]);    
        m_label = values[1];
        // Only an exact uppercase "Y" counts as true; "y", "N" or any other text gives false.
        m_hasParam = (values[2] == "Y");
        m_description = values[3];
        m_finishedDescription = values[4];
        m_isTime = (values[5] == "Y");
    }

    public bool IsTime
    {
        get { return m_isTime; }
        set { m_isTime = value; }
    }

    public string FinishedDescription
    {
        get { return m_finishedDescription; }
        set { m_finishedDescription = value; }
    }
    
    public LevelChallenge Challenge_id
    {
        get { return m_challenge_id; }
        set { m_challenge_id = value; }
    }
    
    
    public string Description
    {
        get { return m_description; }
        set { m_description = value; }
    }
    
    public string Label
    {
        get { return m_label; }
        set { m_label = value; }
    }

    public bool HasParam
    {
        get { return m_hasParam; }
        set { m_hasParam = value; }
    }


}


public class ChallengeTemplatesManager   
{

    private         List<ChallengeTemplate>                 m_challengeTemplates = new List<ChallengeTemplate>();

    public ChallengeTemplatesManager()    
    {
        TextAsset challengeTemplatesText = Resources.Load<TextAsset>("textfiles/challenges");
        
        StringReader sr = new StringReader(challengeTemplatesText.text);
        
        while (true)
        {
            string line = sr.ReadLine();
            // Reading stops at the first blank line, so lines after a blank one are never loaded.
            if (line == null || line == string.Empty)
                break;
            else
            {
                m_challengeTemplates.Add(new ChallengeTemplate(line));
            }
        }   
    }
    
    public List<ChallengeTemplate> ChallengeTemplates
    {
        get { return m_challengeTemplates; }
        set { m_challengeTemplates = value; }
    }

    /// <summary>
    /// Returns the first template whose ID matches, so with duplicate IDs the later lines are
    /// unreachable here. Returns null when no line has the ID.
    /// </summary>
    public ChallengeTemplate getTemplate(ChallengeTemplate.LevelChallenge challengeTemplateID)
    {
        for (int i=0; i<m_challengeTemplates.Count; i++)
        {
            if (m_challengeTemplates[i].Challenge_id == challengeTemplateID)
                return (m_challengeTemplates[i]);
        }

        return (null);
    }

    /// <summary>
    /// Gives the position in file order, for example 2 for the third line read, or -1 when the ID
    /// is absent. Like getTemplate, it takes the first match.
    /// </summary>
    public int getIndex(ChallengeTemplate.LevelChallenge challengeTemplateID)
    {
        for (int i=0; i<m_challengeTemplates.Count; i++)
        {
            if (m_challengeTemplates[i].Challenge_id == challengeTemplateID)
                return (i);
        }
        
        return (-1);
    }
}
