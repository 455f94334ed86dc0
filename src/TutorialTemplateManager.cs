/*
 * Loads each JSON TextAsset under the Resources tutorials folder into a template once, at
 * construction. getTutorials then builds fresh Tutorial instances from those templates for a scene
 * and level.
 */
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;
using System.Linq;


public class TutorialTemplateManager {

	private List<TutorialTemplate> m_tutorialTemplates = new List<TutorialTemplate>();
		
	public TutorialTemplateManager()
	{
		//convert tutorials from JSON
		TextAsset[] jsons = Resources.LoadAll<TextAsset>("tutorials");
		
		for(int i=0;i<jsons.Length;i++)
		{
			TutorialTemplate tutorialTemplate = new TutorialTemplate(jsons[i]);
			m_tutorialTemplates.Add(tutorialTemplate);
		}
	}
	
	public List<Tutorial> getTutorials(string scene, string completedTutorialIDS)
	{
		return getTutorials(scene, completedTutorialIDS,0);
	}
	
	public List<Tutorial> getTutorials(string scene, string completedTutorialIDS, int level)
	{
		List<Tutorial> tutorials = new List<Tutorial>();
		List<int> completedIDs = new List<int>();
		// Completed IDs arrive comma-separated, e.g. "3,,7" yields 3 and 7 since empty entries are
		// dropped; a non-numeric entry makes int.Parse throw.
		string[] completedIDsArray = completedTutorialIDS.Split(new char[]{','},System.StringSplitOptions.RemoveEmptyEntries);
		for(int i=0; i<completedIDsArray.Length;i++)
		{
			completedIDs.Add(int.Parse(completedIDsArray[i]));	
		}
		
		// A template is kept when its scene matches and its Levels include the level, and it is
		// either not yet completed or allowed to repeat.
		var templates = from t in m_tutorialTemplates
			where t.Scene == scene && t.Levels.Contains(level) && (completedIDs.Contains(t.ID)==false || t.CanRepeat!=TutorialTemplate.RepeatMode.Never)
			select t;
		
		foreach(TutorialTemplate t in templates)
		{
			tutorials.Add( new Tutorial( t, completedIDs.IndexOf(t.ID)!=-1) );
		}
		
		Common.logDebug("found "+tutorials.Count+" tutorials");
		
		return tutorials;
	
	}
}
