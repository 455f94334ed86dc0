/*
 * Loads fairy definitions from a JSON text resource into FairyTemplate objects, each with a list
 * of FairyBone pairs that map a bone key to a bone name. FairyTemplateManager parses the whole
 * resource in its constructor and looks templates up by fairy value. A template loads its prefab
 * from Resources only when first asked.
 */
using UnityEngine;
using Boomlagoon.JSON;

using System.IO;
using System.Collections.Generic;

public class FairyBone
{
    private     string          m_bone;
    private     string          m_boneName;
    
    public FairyBone(JSONObject definition)
    {
        m_bone = definition.GetString("bone");
        m_boneName = definition.GetString("bone name");       
    }
    
    public string Bone
    {
        get { return m_bone; }
    }
    
    public string BoneName
    {
        get { return m_boneName; }
    }
}

/**
  * Fairy JSON
  * 1.  fairy - fairy enum value
  * 2.  name - display version of fairy name
  * 3.  prefab name - resource prefab name
  * 4.  unlock cost - cost to unlock
  * 5.  bones - array of JSONObjects w/: bone, bone name pairs
  */
public class FairyTemplate 
{
    private     WinxFairy       m_fairy;
    private     string          m_name;
    private     string          m_prefabName;
    private     GameObject      m_prefab;
    
    private     int             m_unlockCost;
    
    private     List<FairyBone> m_fairyBones = new List<FairyBone>();
    
    public FairyTemplate(JSONObject definition)
    {
       // The JSON number arrives as a double and is truncated to int before becoming the enum, so
       // 2.9 would map to value 2.
       m_fairy = (WinxFairy)((int)definition.GetNumber("fairy"));
       m_name = definition.GetString("name");
       m_prefabName = definition.GetString("prefab name");
       m_unlockCost = (int)definition.GetNumber("unlock cost");

        // Each element of the bones array must be an object holding "bone" and "bone name"
        // strings.
        JSONArray bones = definition.GetArray("bones");
        for (int i=0; i<bones.Length; i++)
        {
            m_fairyBones.Add(new FairyBone(bones[i].Obj));
        }       
    }
    
    public int UnlockCost
    {
        get { return m_unlockCost; }
        set { m_unlockCost = value; }
    }

    public WinxFairy Fairy
    {
        get { return m_fairy; }
        set { m_fairy = value; }
    }
    
    public string Name
    {
        get { return m_name; }
        set { m_name = value; }
    }
    
    public GameObject Prefab
    {
        get 
        {
            Common.logDebug("fairy prefab name = " + m_prefabName);
            // Caches the loaded prefab. If loading fails the field stays null, and the load is
            // retried on each access.
            if (m_prefab == null)
            {
                m_prefab = Resources.Load<GameObject>("Models/Fairies/Prefabs/" + m_prefabName);
            }
            
            return m_prefab; 
        }
    }
    
    /// <summary>
    /// Returns the bone name of the first pair whose bone equals the argument, or null if none
    /// does. A null argument throws, because Equals is called on it.
    /// </summary>
    public string getBoneName(string bone)
    {
        for (int i=0; i<m_fairyBones.Count; i++)
        {
            if (bone.Equals(m_fairyBones[i].Bone))
            {
                return m_fairyBones[i].BoneName;
            }
        }
        
        return null;
    }    
}

public class FairyTemplateManager   
{

    public List<FairyTemplate> m_fairyTemplates = new List<FairyTemplate>();

    public FairyTemplateManager()    
    {
        TextAsset fairyTemplatesText = Resources.Load<TextAsset>("textfiles/fairies");

        StringReader sr = new StringReader(fairyTemplatesText.text);    
        string fairiesJsonText = sr.ReadToEnd();        
       
        // convert to JSON        
        JSONObject fairiesJson = JSONObject.Parse(fairiesJsonText);

        // Expects the JSON root to be an object with a "fairies" array; templates are kept in
        // array order.
        JSONArray fairiesArray = fairiesJson.GetArray("fairies");
        
        for (int i=0; i<fairiesArray.Length; i++)
        {
            m_fairyTemplates.Add(new FairyTemplate(fairiesArray[i].Obj));
        }

    }
    
    /// <summary>
    /// The first match wins, so duplicate fairy values hide later entries. Returns null when the
    /// value is absent.
    /// </summary>
    public FairyTemplate getTemplate(WinxFairy templateID)
    {
        for (int i=0; i<m_fairyTemplates.Count; i++)
        {
            if (m_fairyTemplates[i].Fairy == templateID)
                return (m_fairyTemplates[i]);
        }

        return (null);
    }
 

}
