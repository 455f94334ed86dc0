using UnityEngine;
using System.Collections.Generic;

using Boomlagoon.JSON;
using System.IO;

public class SpellTemplatesManager
{
    public List<SpellTemplate> m_spellTemplates = new List<SpellTemplate>();

    public SpellTemplatesManager()
    {
        // Built after the fairy is chosen: each component loads its prefab from that fairy's
        // Spells folder.
        TextAsset textAsset = Resources.Load<TextAsset>("textfiles/spells");

        StringReader sr = new StringReader(textAsset.text);
        string text = sr.ReadToEnd();
        JSONObject jsonObj = JSONObject.Parse(text);

        JSONArray templates = jsonObj.GetArray("Spells");


        for (int i = 0; i < templates.Length; i++)
        {
            m_spellTemplates.Add(new SpellTemplate(templates[i].Obj));
        }
    }

    /// <summary>
    /// Linear search on the spell id; returns null for an unknown ID.
    /// </summary>
    public SpellTemplate getTemplate(int spellTemplateID)
    {
        for (int i = 0; i < m_spellTemplates.Count; i++)
        {
            if (m_spellTemplates[i].Id == spellTemplateID)
            {
                return m_spellTemplates[i];
            }
        }
        return null;
    }
}
