/*
 * Holds a tutorial event's definition and its live run. TutorialEventTemplate reads an event ID,
 * optional start and end condition lists and an Actions array from JSON, and checkValid decides
 * whether the event may begin. TutorialEvent creates every action at construction. Its update then
 * checks the end conditions each frame against progress and the queue of key=value event strings,
 * updating the actions while unfinished and shutting them down once done.
 */
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class TutorialEventTemplate
{
	private int m_ID;
	private List<TutorialCondition> m_startConditions = new List<TutorialCondition>();
	private List<TutorialCondition> m_EndConditions = new List<TutorialCondition>();
	private List<TutorialActionTemplate> m_Actions = new List<TutorialActionTemplate>();
	
	public TutorialEventTemplate(JSONObject definition)
	{
		// EventID is a JSON number truncated to int.
		m_ID = (int)definition.GetNumber("EventID");
		
		//start conditions
		if(definition.ContainsKey("Start Conditions"))
		{
			// Each array entry's Obj becomes a TutorialCondition; a missing key just leaves the
			// list empty.
			JSONArray startconditions = definition.GetArray("Start Conditions");
			for(int i=0;i<startconditions.Length;i++)
			{
				m_startConditions.Add(new TutorialCondition(startconditions[i].Obj));
			}
		}
		
		//end conditions
		if(definition.ContainsKey("End Conditions"))
		{
			JSONArray endconditions = definition.GetArray("End Conditions");
			for(int i=0;i<endconditions.Length;i++)
			{
				m_EndConditions.Add(new TutorialCondition(endconditions[i].Obj));
			}
		}
		
		//actions
		JSONArray actions = definition.GetArray("Actions");
		for(int i=0;i<actions.Length;i++)
		{
			m_Actions.Add(new TutorialActionTemplate(actions[i].Obj));
		}
	}

	public List<TutorialCondition> StartConditions {
		get {
			return this.m_startConditions;
		}
		set {
			m_startConditions = value;
		}
	}

	public List<TutorialCondition> EndConditions {
		get {
			return this.m_EndConditions;
		}
		set {
			m_EndConditions = value;
		}
	}

	public List<TutorialActionTemplate> Actions {
		get {
			return this.m_Actions;
		}
		set {
			m_Actions = value;
		}
	}

	public int ID {
		get {
			return this.m_ID;
		}
		set {
			m_ID = value;
		}
	}

	/// <summary>
	/// Every start condition must hold, and an empty list counts as valid. Evaluation stops at the
	/// first failure. Types not handled here, such as PressedButton, are ignored and so never block
	/// a start.
	/// </summary>
	public bool checkValid(Game.GameMode gameMode, float progress, List<int> completedEvents, bool hasPlayed, List<string> eventQueue)
	{
		bool valid = true;
		for(int i=0;i<m_startConditions.Count;i++)
		{
				
			switch(m_startConditions[i].m_conditionType)
			{
				case TutorialCondition.ConditionType.DistanceStart:
					// The condition passes once progress reaches the distance; e.g. Distance 50
					// blocks at progress 49.9 and passes at 50.
					if(progress<m_startConditions[i].Distance)
					{
						valid=false;
					}
					break;
				case TutorialCondition.ConditionType.CompletedEvent:
					// Requires the referenced event ID to be in completedEvents.
					if(completedEvents.IndexOf( m_startConditions[i].EventNo )==-1)
					{
						valid = false;
					}
					break;
				case TutorialCondition.ConditionType.HasPlayed:
					if(hasPlayed==false)
					{
						valid=false;
					}
					break;
				case TutorialCondition.ConditionType.HasNotPlayed:
					if(hasPlayed)
					{
						valid=false;
					}
					break;
				case TutorialCondition.ConditionType.PickedUp:
					bool foundit = false;
					for(int j=0;j<eventQueue.Count;j++)
					{
						// Queue entries look like key=value, e.g. PickedUp=Coin splits into
						// PickedUp and Coin. The && short-circuit means entries without '=', such
						// as BossHit, fail on parts[0] before parts[1] is read.
						string[] parts = eventQueue[j].Split('=');
						if(parts[0].Equals("PickedUp") && parts[1].Equals(m_startConditions[i].PickupObject))
						{
							foundit = true;
							Debug.Log("found it");
							break;
						}
					}
					if(foundit==false)
					{
						valid=false;
					}
					
					break;
				case TutorialCondition.ConditionType.BossBattlePhase:
                    bool foundBattlePhasePickup = false;
					for(int j=0;j<eventQueue.Count;j++)
					{
						string[] parts = eventQueue[j].Split('=');
                        // Matches a BattlePhase entry whose value equals the condition's phase
                        // string exactly.
                        if(parts[0].Equals("BattlePhase") && parts[1].Equals(m_startConditions[i].CurrentBattlePhase))
						{
                            foundBattlePhasePickup = true;
							break;
						}
					}
                    if (foundBattlePhasePickup == false)
					{
						valid=false;
					}					
					break;
			}
			if(!valid)
				break;
		}
		
		return valid;
	}
	
	
}
public class TutorialEvent
{
	private bool m_completed;
	private float m_startTime;
	private TutorialEventTemplate m_tutorialEventTemplate;
	/// <summary>
	/// Holds one TutorialAction per template action, in template order, so shutdownEvent undoes
	/// them in that same order.
	/// </summary>
	private List<TutorialAction> m_actions = new List<TutorialAction>();
	
	public TutorialEvent (GameObject rootObject, TutorialEventTemplate tutorialEventTemplate)
	{
		m_tutorialEventTemplate = tutorialEventTemplate;
		
		// Actions take effect here, in template order, because each TutorialAction applies itself
		// when constructed.
		for(int i=0;i<tutorialEventTemplate.Actions.Count;i++)
		{
			m_actions.Add(new TutorialAction(rootObject, tutorialEventTemplate.Actions[i]));
		}
		
		Common.logDebug("id="+tutorialEventTemplate.ID + ", end conditions="+tutorialEventTemplate.EndConditions.Count);
	}

	public TutorialEventTemplate TutorialEventTemplate {
		get {
			return this.m_tutorialEventTemplate;
		}
		set {
			m_tutorialEventTemplate = value;
		}
	}
	
	/// <summary>
	/// Returns true only on the frame all end conditions match, and shuts the actions down first.
	/// An event with no end conditions never completes and keeps its actions running. Matching
	/// stops at the first unmet condition.
	/// </summary>
	public bool update(Game.GameMode gameMode, float progress, List<string> eventQueue, List<int> completedEvents)
	{
		bool completed = true;
		
		if(m_tutorialEventTemplate.EndConditions.Count>0)
		{
			
			for(int i=0;i<m_tutorialEventTemplate.EndConditions.Count; i++)
			{
	
				switch(m_tutorialEventTemplate.EndConditions[i].m_conditionType)
				{
					case TutorialCondition.ConditionType.DistanceEnd:
						// Met once progress reaches the distance, the same comparison as
						// DistanceStart.
						if(progress < m_tutorialEventTemplate.EndConditions[i].Distance)
						{
							completed=false;
						}
						break;
					case TutorialCondition.ConditionType.PressedButton:
						bool inqueue = false;
						for(int j=0;j<eventQueue.Count;j++)
						{
							string[] parts = eventQueue[j].Split('=');
							if(parts[0].Equals("ButtonPressed") && parts[1].Equals(m_tutorialEventTemplate.EndConditions[i].ButtonPressed))
							{
								inqueue = true;
								break;
							}
						}
						if(inqueue==false)
						{
							completed = false;
						}
						break;
					case TutorialCondition.ConditionType.SwitchGameMode:
						bool modeChangeInQueue = false;
						for(int j=0;j<eventQueue.Count;j++)
						{
							string[] parts = eventQueue[j].Split('=');
							// GameMode.ToString() must equal the text
							// TutorialManager.changeGameMode wrote, which is the enum name.
							if(parts[0].Equals("ChangedGameMode") && parts[1].Equals(m_tutorialEventTemplate.EndConditions[i].GameMode.ToString()))
							{
								modeChangeInQueue = true;
								break;
							}
						}
						if(modeChangeInQueue==false)
						{
							completed = false;
						}
						break;
					case TutorialCondition.ConditionType.PickedUp:
						bool foundIt = false;
						for(int j=0;j<eventQueue.Count;j++)
						{
							string[] parts = eventQueue[j].Split('=');
							if(parts[0].Equals("PickedUp") && parts[1].Equals(m_tutorialEventTemplate.EndConditions[i].PickupObject))
							{
								foundIt = true;
								break;
							}
						}
                        if (!foundIt)
						{
							completed = false;
						}
						break;
					case TutorialCondition.ConditionType.BossHit:
						bool hit = false;
						for(int j=0;j<eventQueue.Count;j++)
						{
							// BossHit is matched as the whole entry, with no =value part.
							if(eventQueue[j].Equals("BossHit"))
							{
								hit = true;
								break;
							}
						}
						if(hit == false)
						{
							completed = false;
						}
						break;
					case TutorialCondition.ConditionType.BossBattlePhase:
						bool foundBattlePhase = false;
						for(int j=0;j<eventQueue.Count;j++)
						{
							string[] parts = eventQueue[j].Split('=');
							if(parts[0].Equals("BattlePhase") && parts[1].Equals(m_tutorialEventTemplate.EndConditions[i].CurrentBattlePhase))
							{
								foundBattlePhase = true;
								break;
							}
						}
						if(foundBattlePhase == false)
						{
							completed = false;
						}
						break;
				}
				// Once one condition fails the rest are skipped, since the result cannot become
				// true again.
				if(completed == false)
					break;
				
				
			}//for
		}//no conditions
		else
		{
			completed=false;
		}
		
		if(!completed)
		{
			for(int i=0;i<m_actions.Count;i++)
			{
				m_actions[i].update(gameMode);
			}
		}
		else
		{
			//shutdown event
			shutdownEvent();
		}
		
		return completed;
	}
	
	internal void shutdownEvent ()
	{
		for(int i=0;i<m_actions.Count; i++)
		{
			m_actions[i].shutDown();
		}
	}
	
	public void start()
	{
	}
	
}
