// Stand-in for NGUI 3's static Localization, written from the game's calls. Texts come from
// Resources/Localization.txt: a CSV whose header is KEY,<language>,... and then one key a line.
// The language starts as the one saved under the PlayerPrefs key "UI.Lang" (the game's
// ToggleLanguageButton saves it there) when that is known, else null, which reads the first
// language column. The file is read again when the engine has been reset for a new run.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public static class Localization
{
    static bool s_loaded;
    static TextAsset s_asset;
    static string[] s_languages = new string[0];
    static Dictionary<string, string[]> s_texts = new Dictionary<string, string[]>();
    static string s_language;

    public static string[] knownLanguages
    {
        get
        {
            Load();
            return s_languages;
        }
    }

    /// <summary>Setting a known language switches the texts and sends "OnLocalize" to every active object.</summary>
    public static string language
    {
        get
        {
            Load();
            return s_language;
        }
        set
        {
            Load();
            if (value == s_language || !s_languages.Contains(value))
                return;
            s_language = value;
            foreach (GameObject root in Engine.s_roots.ToArray())
                if (root.activeInHierarchy)
                    root.BroadcastMessage("OnLocalize");
        }
    }

    /// <summary>The key's text in the current language, or the key when there is none.</summary>
    public static string Get(string key)
    {
        Load();
        string[] texts;
        int column = s_language == null ? 0 : System.Array.IndexOf(s_languages, s_language);
        if (key != null && s_texts.TryGetValue(key, out texts) && column >= 0 && column < texts.Length && texts[column].Length > 0)
            return texts[column];
        return key;
    }

    static void Load()
    {
        TextAsset asset = Resources.Load<TextAsset>("Localization");
        if (s_loaded && ReferenceEquals(asset, s_asset))
            return;
        s_loaded = true;
        s_asset = asset;
        s_languages = new string[0];
        s_texts = new Dictionary<string, string[]>();
        List<List<string>> rows = asset == null ? new List<List<string>>() : Parse(asset.text);
        if (rows.Count > 0)
            s_languages = rows[0].Skip(1).Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
        foreach (List<string> row in rows.Skip(1))
        {
            string key = row[0].Trim();
            if (key.Length > 0)
                s_texts[key] = row.Skip(1).Select(t => t.Replace("\\n", "\n")).ToArray();
        }
        string saved = PlayerPrefs.HasKey("UI.Lang") ? PlayerPrefs.GetString("UI.Lang") : null;
        s_language = s_languages.Contains(saved) ? saved : null;
    }

    /// <summary>CSV rows; a field in double quotes may hold commas, line breaks and doubled quotes.</summary>
    static List<List<string>> Parse(string text)
    {
        List<List<string>> rows = new List<List<string>>();
        List<string> row = new List<string>();
        StringBuilder field = new StringBuilder();
        bool quoted = false;
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (quoted)
            {
                if (c != '"')
                    field.Append(c);
                else if (i + 1 < text.Length && text[i + 1] == '"')
                    field.Append(text[++i]);
                else
                    quoted = false;
            }
            else if (c == '"')
                quoted = true;
            else if (c == ',')
            {
                row.Add(field.ToString());
                field.Clear();
            }
            else if (c == '\n' || c == '\r')
            {
                if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    i++;
                row.Add(field.ToString());
                field.Clear();
                if (row.Count > 1 || row[0].Length > 0)
                    rows.Add(row);
                row = new List<string>();
            }
            else
                field.Append(c);
        }
        row.Add(field.ToString());
        if (row.Count > 1 || row[0].Length > 0)
            rows.Add(row);
        return rows;
    }
}
