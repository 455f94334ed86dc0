/*
 * Loads every boss definition once, at construction, from the bosses text asset in Resources. It
 * parses the "Bosses" JSON array into BossTemplate objects kept in file order, which getTemplate
 * searches.
 */
using UnityEngine;
using System.IO;
using Boomlagoon.JSON;
using System.Collections.Generic;

public class BossTemplateManager {
    List<BossTemplate> m_bossTemplates = new List<BossTemplate>();

    public BossTemplateManager() {
        TextAsset bindata = Resources.Load("textfiles/bosses") as TextAsset;

        // Read data from text asset as a string
        StringReader reader = new StringReader(bindata.text);
        string text = reader.ReadToEnd();

        // Parse a JSON object from the read string
        JSONObject obj = JSONObject.Parse(text);
        JSONArray tempArray = obj.GetArray("Bosses");
        for (int i = 0; i < tempArray.Length; i++) {
            m_bossTemplates.Add(new BossTemplate(tempArray[i].Obj));
        }
    }

    /// <summary>
    /// Linear search by boss type; returns the first matching template, or null if none matches.
    /// </summary>
    public BossTemplate getTemplate(IOTemplate.IOType bossType) {
        for (int i = 0; i < m_bossTemplates.Count; i++ ) {
            if (m_bossTemplates[i].m_bossType== bossType)
            {
                return m_bossTemplates[i];
            }
        }
        return null;
    }
}
