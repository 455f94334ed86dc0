/*
 * Loads tutorial definitions from JSON text assets and runs each one as a set of events.
 * TutorialTemplate holds the parsed definition. Tutorial copies its event templates into a pending
 * list; on each update it moves events that become valid into the active list, and active events
 * that finish into the completed IDs. Completed IDs feed back into the validity checks, so events
 * can depend on earlier ones. finishedTutorial records the tutorial's ID in
 * SavedGameState.Tutorials.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Boomlagoon.JSON;

public class TutorialTemplate
{
	public enum RepeatMode
	{
		Never,
		Limited,
		Always
	};
	string m_Label;
	int m_ID;
	List<int> m_Levels = new List<int>();
	string m_scene;
	RepeatMode m_canRepeat;
	List<TutorialEventTemplate> m_EventTutorials = new List<TutorialEventTemplate>();

	/// <summary>
	/// Levels is a comma-separated string, and each part goes through int.Parse, which throws on a
	/// non-numeric part. Repeat Mode is matched to RepeatMode ignoring case.
	/// </summary>
	public TutorialTemplate(TextAsset textAsset)
	{
		StringReader reader = new StringReader(textAsset.text);
	   
		string json = reader.ReadToEnd();
		JSONObject jsonFile = JSONObject.Parse(json);
		
		m_ID = (int)jsonFile.GetNumber("ID");
		m_Label = jsonFile.GetString("Label");		
		
		string levels = jsonFile.GetString("Levels");
		string[] split = levels.Split(new Char[] { ',' });
		for(int i = 0; i<split.Length; i++)
		{
			m_Levels.Add(int.Parse(split[i]));
		}
		
		m_scene = jsonFile.GetString("Scene");
		m_canRepeat = (RepeatMode)Enum.Parse(typeof(RepeatMode), jsonFile.GetString("Repeat Mode"), true);
		
		JSONArray events = jsonFile.GetArray("Events");
		for(int i = 0; i < events.Length; i++)
		{
			TutorialEventTemplate newEvent = new TutorialEventTemplate(events[i].Obj);
			m_EventTutorials.Add(newEvent);		
		}
	}

	public string Label
	{
		get { return m_Label; }
		set { m_Label = value; }
	}	
	public int ID
	{
		get { return m_ID; }
		set { m_ID = value; }
	}	
	public string Scene
	{
		get { return m_scene; }
	}	
	public List<int> Levels
	{
		get { return m_Levels; }
		set { m_Levels = value; }
	}
	public List<TutorialEventTemplate> EventTutorials
	{
		get { return m_EventTutorials; }
		set { m_EventTutorials = value; }
	}
	public RepeatMode CanRepeat
	{
		get { return m_canRepeat; }
		set { m_canRepeat = value; }
	}
}

public class Tutorial 
{
	TutorialTemplate m_tutorialTemplate;
	bool m_hasPlayed;
	List<TutorialEventTemplate> m_pendingEvents = new List<TutorialEventTemplate>();
	List<TutorialEvent> m_activeEvents = new List<TutorialEvent>();
	List<int> m_completedEvents = new List<int>();
	
	public Tutorial(TutorialTemplate tutorialTemplate, bool hasPlayed)
	{
		m_tutorialTemplate = tutorialTemplate;
		m_pendingEvents.AddRange(m_tutorialTemplate.EventTutorials);
		m_hasPlayed = hasPlayed;
	}

	/// <summary>
	/// Active events are finished first, so IDs completed this frame are already visible to the
	/// pending checks. Both loops run backwards so that RemoveAt does not skip the next entry.
	/// </summary>
	public void update(GameObject rootObject, Game.GameMode gameMode, float progress, List<string> eventQueue)
	{
		for(int i = m_activeEvents.Count - 1; i >= 0; --i)
		{
			if(m_activeEvents[i].update(gameMode, progress, eventQueue, m_completedEvents))
			{
				Common.logDebug("removing Event " + m_activeEvents[i].TutorialEventTemplate.ID);
				m_completedEvents.Add(m_activeEvents[i].TutorialEventTemplate.ID);
				m_activeEvents.RemoveAt(i);
			}
		}
		
		for(int i = m_pendingEvents.Count - 1; i >= 0; --i)
		{
			if(m_pendingEvents[i].checkValid(gameMode, progress, m_completedEvents, m_hasPlayed, eventQueue))
			{
				TutorialEvent newEvent = new TutorialEvent(rootObject, m_pendingEvents[i]);
				m_activeEvents.Add(newEvent);
				Common.logDebug("adding Event " + m_pendingEvents[i].ID);
				m_pendingEvents.RemoveAt(i);
			}
		}
	}
	
	public override string ToString()
	{
		return m_tutorialTemplate.Label;
	}
	
	/// <summary>
	/// Shuts down the active events and returns every event to pending; m_hasPlayed is kept.
	/// </summary>
	internal void reset()
	{
		Common.logDebug("tutorial reset");
		m_pendingEvents.Clear();
		for(int i = 0; i < m_activeEvents.Count; i++)
		{
			m_activeEvents[i].shutdownEvent();
		}
		m_activeEvents.Clear();
		m_pendingEvents.AddRange(m_tutorialTemplate.EventTutorials);
		m_completedEvents.Clear();
	}
	
	/// <summary>
	/// Appends this ID to the comma-separated saved list, so "3" becomes "3,7"; calling it again
	/// appends the ID again.
	/// </summary>
	internal void finishedTutorial()
	{
		string tutorials = SavedGameState.Tutorials;
		if(tutorials.Length == 0)
		{
			SavedGameState.Tutorials = m_tutorialTemplate.ID.ToString();
		}
		else
		{
			SavedGameState.Tutorials = tutorials + "," + m_tutorialTemplate.ID;
		}
		m_hasPlayed = true;
	}
}
