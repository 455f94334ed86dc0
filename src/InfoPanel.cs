/*
 * Loads the localized credits text, turns heading tags into coloured, optionally bold markup, and
 * splits the text at "<IMAGE>" markers. The segments fill the child labels in order. The version
 * label gets the version text file instead.
 */
using UnityEngine;

public class InfoPanel : MonoBehaviour 
{
    public UILabel VersionText;
	public bool HeadingsAreBold;
	public string HeadingColour = "ffe600";
	
	void Start()
	{
		// Need to delay a bit so the language gets set first
		Invoke("OnLocalize", 0.1f);
	}
	
	private void OnLocalize()
	{
        string creditsFile = "credits-en";
		  
		// An empty localization result keeps the "credits-en" default.
		string localizedCreditsFile = Localization.Get("CREDITSFILE");
		string credits = string.Empty;
		if (localizedCreditsFile != string.Empty)
			creditsFile = localizedCreditsFile;
	      	  
	  	TextAsset textFile = Resources.Load<TextAsset>("textfiles/" + creditsFile);
		
		if (textFile != null)
		{
			credits = textFile.text;
			
			// Replace [h1] tags with the correct text
			string replaceFront = "[" + HeadingColour + "]";
			string replaceBack = "[-]";
			if (HeadingsAreBold)
			{
				replaceBack = "[/b][-]";
				replaceFront += "[b]";
			}
			// "[h1]Team[-]" with bold headings becomes "[ffe600][b]Team[/b][-]". Every "[-]" in
			// the file gets the closing tags, not only those after headings.
			credits = credits.Replace("[h1]", replaceFront).Replace("[-]", replaceBack);
		}
		
		// A missing file leaves credits empty, giving one empty segment for the first label.
		string[] textbits = credits.Split(new string[] { "<IMAGE>" }, System.StringSplitOptions.None);

		UILabel[] labels = GetComponentsInChildren<UILabel>();
		
		// This looks through up to the number of labels we have and shows any text we have
		int j = 0;
		foreach (string segment in textbits)
		{
			// Segments beyond the label count are dropped.
			if (j >= labels.Length) break;
			UILabel label = labels[j];
			
            // The version label never takes a segment but still uses up one position, so the
            // segment in its slot is skipped.
            if (label != VersionText)
			    label.text = segment;
			j += 1;
		}

        // Update our version string
        TextAsset ver = Resources.Load<TextAsset>("textfiles/version");
        if (ver != null && VersionText != null)
            VersionText.text = ver.text;
	}
}
