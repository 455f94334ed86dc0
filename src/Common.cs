/*
 * Holds game-wide tuning constants, cost formulas, lazily created template managers, and helpers
 * that search and change GameObject hierarchies. Each manager property creates its manager on
 * first access and reuses it afterwards. Init builds all of them at once, replacing any already
 * made. The hierarchy helpers recurse depth-first through Transform children.
 */
using UnityEngine;
using System.Collections.Generic;

public static class Common
{

    //--------------------------------------------------------
    // statics
    //--------------------------------------------------------
    public      const           int             NUM_SLOTS_DOWN = 3;
    /// <summary>
    /// The interactive grid is 3 by 3. NUM_INTERACTIVE_SLOTS is written as 9 rather than computed,
    /// so it must be changed along with these two.
    /// </summary>
    public      const           int             NUM_SLOTS_ACROSS = 3;
    public      const           int             NUM_INTERACTIVE_SLOTS = 9;

    public      const           int             NUM_MASK_SLOTS_DOWN = 5;
    public      const           int             NUM_MASK_SLOTS_ACROSS = 5;
    public      const           int             MASK_OFFSET_X = 2;
    public      const           int             MASK_OFFSET_Y = 2;
    /// <summary>
    /// Written as the literal 25 for the 5 by 5 mask grid rather than derived, so keep it in step
    /// with the two dimensions above.
    /// </summary>
    public      const           int             NUM_MASK_SLOTS = 25;

    public      const           float           XSEPARATION = 2.75f;
    public      const           float           YSEPARATION = 2.25f;
    
    public      const           int             BOSS_START_OFFSET = 3;

    
    private     const           int             BASE_SPELL_COST = 10;
    
    public      const           int             BOSS_SPELL_COST = BASE_SPELL_COST;

    /// <summary>
    /// Works out to 10 * 5 = 50.
    /// </summary>
    public      const           int             LIVES_UPGRADE_COST = BASE_SPELL_COST * 5;

    // platforms revive for 50 lives
    private     const           int             BASE_REVIVE_COST = 50;

    public      const           int             FISH_COST = 1;

    public      const           float           MOB_RELOCATION_TIME = 0.5f;

    public      const           float           START_OFFSET = 56.4f;
    public      const           float           DEFAULT_RUN_SPEED = 18.0f;
    /// <summary>
    /// Half of 18.0, so 9.0.
    /// </summary>
    public      const           float           BOSS_BACKSTROKE_SPEED = DEFAULT_RUN_SPEED/2;
    
    /// <summary>
    /// These are static fields rather than consts, so any code can change them at runtime.
    /// </summary>
    public      static          int             GEMS_FOR_DEFEATING_ENEMY = 500;

    public      static          float           INVERT_CONTROLS_TIME = 5f;

    public		static	        int				FACEBOOK_REWARD = 50;
    
    
    /// <summary>
    /// Each stays null until its matching property or Init creates it.
    /// </summary>
    private static SectionTemplatesManager m_sectionTemplatesManager;
    private static IOTemplatesManager m_IOTemplatesManager;
    private static ChallengeTemplatesManager m_challengeTemplatesManager;
    private static IOPathTemplatesManager m_IOPathTemplatesManager;
    private static FairyTemplateManager m_fairyTemplateManager;
    private static TutorialTemplateManager m_tutorialTemplateManager;

    public static SectionTemplatesManager SectionTemplatesManager
    {
        get
        {
		    // Created on first access, so the first caller pays for the constructor's work.
		    if (m_sectionTemplatesManager == null)
	        {
	            m_sectionTemplatesManager = new SectionTemplatesManager();
	        }
	
		    return m_sectionTemplatesManager; 
        }
    }

    /// <summary>
    /// Worked example: level 11 gives (11 + 9) / 10 = 2, a cost of 20. Level 10 gives 19 / 10 = 1,
    /// a cost of 10. Level 0 gives 9 / 10 = 0, a cost of 0.
    /// </summary>
    public static int getSpellCost(int level)
    {
        // rounds up the cost to the next multiple of 10,
        // so it stays at 10 for the first 10 levels,
        // and rises by 10 every 10 levels after that
        return BASE_SPELL_COST * ( (level + (BASE_SPELL_COST - 1) ) / BASE_SPELL_COST);
    }
    
    public static int getReviveCost(int level)
    {
        // Uses the same ten-level steps as getSpellCost but in units of 50. Levels 1 to 10 give
        // 50, level 11 gives 100, and level 21 gives (21 + 9) / 10 = 3, so 150.
        return BASE_REVIVE_COST * ( (level + (BASE_SPELL_COST - 1) ) / BASE_SPELL_COST);
    }


    public static IOTemplatesManager IOTemplatesManager
    {
        get
        {
            if (m_IOTemplatesManager == null)
            {
                m_IOTemplatesManager = new IOTemplatesManager();
            }
            
            return m_IOTemplatesManager; 
        }
    }

    public static ChallengeTemplatesManager ChallengeTemplatesManager
    {
        get
        {
            if (m_challengeTemplatesManager == null)
            {
                m_challengeTemplatesManager = new ChallengeTemplatesManager();
            }
            
            return m_challengeTemplatesManager; 
        }
    }

    public static IOPathTemplatesManager IOPathTemplatesManager
    {
        get
        {
            if (m_IOPathTemplatesManager == null)
            {
                m_IOPathTemplatesManager = new IOPathTemplatesManager();
            }
            
            return m_IOPathTemplatesManager; 
        }
    }
    
    public static FairyTemplateManager FairyTemplateManager
    {
        get
        {
            if (m_fairyTemplateManager == null)
            {
                m_fairyTemplateManager = new FairyTemplateManager();
            }
            
            return m_fairyTemplateManager; 
        }
    }
    
    public static TutorialTemplateManager TutorialTemplateManager
    {
        get
        {
            if (m_tutorialTemplateManager == null)
            {
                m_tutorialTemplateManager = new TutorialTemplateManager();
            }
            
            return m_tutorialTemplateManager; 
        }
    }


    /// <summary>
    /// Constructs every manager anew even if a property already created one, so references taken
    /// earlier keep pointing at the old instances. The challenge and fairy managers load their text
    /// assets in their constructors, so calling this up front moves that loading out of first use.
    /// </summary>
    public static void Init()
    {
        logDebug("common init");
        m_sectionTemplatesManager = new SectionTemplatesManager();
        m_IOTemplatesManager = new IOTemplatesManager();
        m_challengeTemplatesManager = new ChallengeTemplatesManager();
        m_IOPathTemplatesManager = new IOPathTemplatesManager();
        m_fairyTemplateManager = new FairyTemplateManager();
        m_tutorialTemplateManager = new TutorialTemplateManager();
    }

	
    /// <summary>
    /// An extension on GameObject. In child mode it walks depth-first, testing each child's name
    /// before descending into it, and returns the first match. go itself is never tested, and null
    /// means no descendant matched. With bSearchInChildren false it ignores go and uses the
    /// scene-wide GameObject.Find.
    /// </summary>
    public static GameObject Find(this GameObject go, string nameToFind, bool bSearchInChildren = true){

        if (bSearchInChildren)
        {
            Transform transform = go.transform;

            int nChildren = transform.childCount;
            for ( int i = 0; i < nChildren; i++) {
                Transform childTransform = transform.GetChild(i);

                //recursively loop through the child transforms
                if( childTransform.gameObject.name == nameToFind ) {
                    return childTransform.gameObject;
                }
                else
                {
                    GameObject foundGO = Find(childTransform.gameObject, nameToFind, bSearchInChildren);
                    if ( foundGO != null)
                    {
                        return (foundGO);
                        
                    }
                    
                }
            }  

            return null;
        }
        else
        {
            return GameObject.Find(nameToFind);
        }
     
    }
    
    // returns a list of game objects that are children of the parent that match tag - searches recursively
    // nearer the beggining is more efficient if you know which folder ordering in hierarchy tab an object is in (i.e. rams are first children)
    public static List<GameObject> FindObjectsWithTag(GameObject parent, string tagToFind){

        // A child whose tag matches is added but not searched further, so tagged objects nested
        // under another tagged object are left out. The parent's own tag is never checked, and
        // results follow hierarchy order.
        List<GameObject> goList = new List<GameObject>();

        Transform transform = parent.transform;

        int nChildren = transform.childCount;
        for ( int i = 0; i < nChildren; i++) {
            Transform childTransform = transform.GetChild(i);
            
            //recursively loop through the child transforms
            if( childTransform.gameObject.tag == tagToFind ) {
                goList.Add(childTransform.gameObject);
            }
            else
            {
                goList.AddRange(FindObjectsWithTag(childTransform.gameObject, tagToFind));               
            }
        }  
        
        return goList;   
    }
   
    /// <summary>
    /// Recurses into every child before setting go's own layer, so the whole subtree, at any depth,
    /// ends up on the given layer.
    /// </summary>
    public static void SetLayerRecursively(GameObject go, int layer){

        Transform transform = go.transform;
        
        int nChildren = transform.childCount;
        for ( int i = 0; i < nChildren; i++) {
            Transform childTransform = transform.GetChild(i);
            GameObject childGO = childTransform.gameObject;
            
            //recursively loop through the child transforms
            SetLayerRecursively(childGO, layer);
        }  

        go.layer = layer;
    }

    /// <summary>
    /// Returns 0 for null. Otherwise it sums particleCount, the number of particles alive right
    /// now, over the ParticleSystems that GetComponentsInChildren finds on go and its children.
    /// </summary>
    public static int GetParticleCount(GameObject go){
        
        if(go==null)
            return(0);

        ParticleSystem[] pss = go.GetComponentsInChildren<ParticleSystem>();
        
        int count = 0;
        for(int i=0;i<pss.Length;i++){
            count+=pss[i].particleCount;
        }

        return count;
    }

    /// <summary>
    /// The body is empty, so calls have no effect, though callers still build their message
    /// strings.
    /// </summary>
    public static void logDebug(string str)
    {
    }

    /// <summary>
    /// "fish" becomes "Fish". An empty string makes Substring(0, 1) throw
    /// ArgumentOutOfRangeException, and null also throws.
    /// </summary>
    public static string FirstCharToUpper(string input)
    {
        return input.Substring(0, 1).ToString().ToUpper() + input.Substring(1);
    }
    
}
