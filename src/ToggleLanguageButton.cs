/*
 * Cycles through LanguageOrder on click, or through Localization.knownLanguages when LanguageOrder
 * is empty, starting from the current language's position. A language is applied and saved only if
 * Localization knows it.
 */
using UnityEngine;

public class ToggleLanguageButton : MonoBehaviour {
	public string[] LanguageOrder;
	
	private int languageIndex;
	
	void Start()
	{
		if (LanguageOrder.Length == 0)
			LanguageOrder = Localization.knownLanguages;
		languageIndex = 0;
        while (languageIndex < LanguageOrder.Length)
        {
            if (LanguageOrder[languageIndex] == Localization.language) {
                break;
            }
            ++languageIndex;
        }
        // If the current language is not in the list, the index starts at 0, so the first click
        // selects index 1.
        if (languageIndex == LanguageOrder.Length) languageIndex = 0;		
    }

	void OnClick()
	{
		// With the cheat active, the full known list is used and the index restarts from the
		// current language; IndexOf gives -1 when that language is missing, so the next index is
		// 0.
		if (CheatManager.isActive(Cheat.LANGUAGES)) {
			LanguageOrder = Localization.knownLanguages;
			languageIndex = System.Array.IndexOf(LanguageOrder, Localization.language);
		}
		
		// Wraps around: with 3 languages, index 2 advances to 0.
		languageIndex = (languageIndex + 1) % LanguageOrder.Length;
		
		string lang = LanguageOrder[languageIndex];
		if (TextUtils.Contains(Localization.knownLanguages, lang)) {
			SetLanguage(lang);
		}
	}

	void SetLanguage (  string lang) 
	{
		// Set the new language and save it in the PlayerPrefs for next time
		Localization.language = lang;
        // Stored under "UI.Lang", and Save writes the preferences to disk at once.
        PlayerPrefs.SetString("UI.Lang", lang);
        PlayerPrefs.Save();
    }
}
