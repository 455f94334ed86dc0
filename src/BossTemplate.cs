/*
 * Holds boss definitions read from JSON. BossTemplate keeps a boss's type, name, mesh file and
 * list of per-level settings. BossLevelTemplate holds the numbers for one level, such as hit
 * points, spell behaviour, wait times and gem reward. getLevelTemplate picks the settings for a
 * level number, and MeshTemplate loads the boss prefab on first use.
 */
using UnityEngine;
using Boomlagoon.JSON;
using System.Collections.Generic;
using System;

public class BossLevelTemplate {
    int m_level;
    int m_hitPoints;
    float m_spellDropChance;
    float m_spellAccuracy;
    int m_minSpells;
    int m_maxSpells;
    float m_spellSpeed;
    float m_blockChance;
    int m_gemReward;
    float m_movementSpeed;
    float m_minWait;
    float m_maxWait;

    /// <summary>
    /// Each value is read by key as a JSON number; integer fields are cast with truncation, so 2.9
    /// becomes 2.
    /// </summary>
    public BossLevelTemplate(JSONObject definition) {
        m_level = (int)definition.GetNumber("Level");
        m_hitPoints = (int)definition.GetNumber("Hitpoints");
        m_spellDropChance = (float)definition.GetNumber("Spell Drop Chance");
        m_spellAccuracy = (float)definition.GetNumber("Spell Accuracy");
        m_minSpells = (int)definition.GetNumber("Min Spells");
        m_maxSpells = (int)definition.GetNumber("Max Spells");
        m_spellSpeed = (float)definition.GetNumber("Spell Speed");
        m_blockChance = (float)definition.GetNumber("Block Chance");
        m_gemReward = (int)definition.GetNumber("Gem Reward");
        m_movementSpeed = (float)definition.GetNumber("Movement Speed");
        m_minWait = (float)definition.GetNumber("Wait Min");
        m_maxWait = (float)definition.GetNumber("Wait Max");
    }

    public int Level {
        get { return m_level; }
        set { m_level =value; }
    }

    public int HitPoints {
        get { return m_hitPoints;}
        set { m_hitPoints = value;}
    }

    public float SpellDropChance {
        get { return m_spellDropChance; }
        set { m_spellDropChance = value; }
    }


    public float SpellAccuracy {
        get {return m_spellAccuracy;}
        set {m_spellAccuracy = value;}
    }


    public int MinSpells {
        get { return m_minSpells; }
        set{ m_minSpells = value;}
    }

    public int MaxSpells {
        get { return m_maxSpells; }
        set{ m_maxSpells = value;}
    }

    public float SpellSpeed {
        get { return m_spellSpeed; }
        set { m_spellSpeed = value; }
    }

    public float BlockChance {
        get { return m_blockChance; }
        set { m_blockChance = value; }
    }

    public int GemReward {
        get { return m_gemReward; }
        set { m_gemReward = value; }
    }

    public float MovementSpeed {
        get { return m_movementSpeed; }
    }

    public float MinWait {
        get { return m_minWait; }
    }

    public float MaxWait {
        get { return m_maxWait; }
    }
}

public class BossTemplate {
    internal IOTemplate.IOType m_bossType;
    string m_meshFilename;
    string m_bossName;


    GameObject m_meshTemplate;
    List<BossLevelTemplate> m_bossLevelTemplates = new List<BossLevelTemplate>();

    public BossTemplate(JSONObject definition) {
        // The stored number is cast to the IOType enum.
        m_bossType = (IOTemplate.IOType)definition.GetNumber("Boss Type");
        m_meshFilename = definition.GetString("Mesh Filename");
        m_bossName = definition.GetString("Boss Name");
        JSONArray levelArray = definition.GetArray("Levels");
        // Levels keep the order of the JSON array.
        for (int i = 0; i < levelArray.Length; i++) {
            m_bossLevelTemplates.Add(new BossLevelTemplate(levelArray[i].Obj));
        }
    }




    internal string BossName {
        get { return m_bossName;}
        set { m_bossName = value;}
    }
    public GameObject MeshTemplate {
        get {
            // Loaded from Resources on first access and then cached; a failed load leaves it null,
            // so the next access tries again.
            if (m_meshTemplate ==  null) {
                m_meshTemplate = Resources.Load("Models/Bosses/Prefabs/" + m_meshFilename) as GameObject;
            }
            return m_meshTemplate;
        }
    }

    /// <summary>
    /// Linear search by the Level value, not by list index. The first match wins, and null is
    /// returned when no level matches.
    /// </summary>
    public BossLevelTemplate getLevelTemplate(int level) {
        for(int i=0;i<m_bossLevelTemplates.Count;i++) {
            if(m_bossLevelTemplates[i].Level == level) {
                return m_bossLevelTemplates[i];
            }
        }
        return null;
    }
}
