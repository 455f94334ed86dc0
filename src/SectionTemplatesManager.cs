/*
 * Loads the section templates from the section_templates text asset at construction and finds them
 * by ID.
 */
using UnityEngine;
using System.Collections.Generic;

using Boomlagoon.JSON;
using System.IO;

public class SectionTemplatesManager
{
    public List<SectionTemplate> m_sectionTemplates = new List<SectionTemplate>();

    public SectionTemplatesManager()
    {
        TextAsset textAsset = Resources.Load<TextAsset>("textfiles/section_templates");

        StringReader sr = new StringReader(textAsset.text);
        string text = sr.ReadToEnd();
        JSONObject jsonObj = JSONObject.Parse(text);

        JSONArray templates = jsonObj.GetArray("Sections");


        for (int i = 0; i < templates.Length; i++)
        {
            m_sectionTemplates.Add(new SectionTemplate(templates[i].Obj));
        }
    }
    public SectionTemplate getTemplate(int sectionTemplateID)
    {
        // Linear search returning the first template with that ID, or null when none matches.
        for (int i = 0; i < m_sectionTemplates.Count; i++)
        {
            if (m_sectionTemplates[i].m_id == sectionTemplateID)
            {
                return m_sectionTemplates[i];
            }
        }
        return null;
    }
}
