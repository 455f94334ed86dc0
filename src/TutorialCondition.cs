/*
 * Parses one tutorial condition from JSON. ConditionType, matched case-insensitively, selects
 * which extra field is read, and the others keep their defaults (EventNo stays -1). HasPlayed,
 * HasNotPlayed and BossHit read no extra data. TutorialEventTemplate.checkValid and
 * TutorialEvent.update read these values when matching progress and queued events.
 */
using UnityEngine;
using Boomlagoon.JSON;

public class TutorialCondition {
	public ConditionType m_conditionType;
	private float m_distance;
	private string m_buttonPressed;
	private string m_currentbattlePhase;
	
	private int m_EventNo = -1;
	private Game.GameMode m_gameMode;
	private string m_pickupObject;

	public TutorialCondition(JSONObject definition)
	{
		string type = definition.GetString("ConditionType");
		// Enum.Parse throws ArgumentException on a name it does not recognise, so a misspelt type
		// stops construction.
		m_conditionType = (ConditionType) System.Enum.Parse( typeof(ConditionType), type, true);
		
		switch(m_conditionType)
		{
		case ConditionType.DistanceStart:
			// Distance is truncated to an int before being stored as a float, so e.g. 12.7 becomes
			// 12.
			m_distance = (int)definition.GetNumber("Distance");
			break;
		case ConditionType.DistanceEnd:
			m_distance = (int)definition.GetNumber("Distance");
			break;
		case ConditionType.PressedButton:
			m_buttonPressed = definition.GetString("ButtonPressed");
			break;
		case ConditionType.CompletedEvent:
			m_EventNo = (int)definition.GetNumber("EventNo");
				break;
		case ConditionType.SwitchGameMode:
			// This is also case-insensitive; the stored mode is later compared by its ToString
			// name against ChangedGameMode events.
			m_gameMode = (Game.GameMode) System.Enum.Parse( typeof(Game.GameMode), definition.GetString("GameMode"), true);
			break;
		case ConditionType.PickedUp:
			m_pickupObject = definition.GetString("Object");
			break;
        case ConditionType.BossBattlePhase:
            m_currentbattlePhase = definition.GetString("BattlePhase");
			break;
			
		}
	}
	
	public enum ConditionType { 
		DistanceStart, 
		DistanceEnd, 
		CompletedEvent, 
		PressedButton, 
		SwitchGameMode, 
		HasPlayed, 
		HasNotPlayed, 
		PickedUp, 
		BossBattlePhase, 
		BossHit
	};

    public string CurrentBattlePhase
    {
        get { return m_currentbattlePhase; }
        set { m_currentbattlePhase = value; }
    }

	public string ButtonPressed {
		get {
			return this.m_buttonPressed;
		}
		set {
			m_buttonPressed = value;
		}
	}

	public float Distance {
		get {
			return this.m_distance;
		}
		set {
			m_distance = value;
		}
	}

	public int EventNo {
		get {
			return this.m_EventNo;
		}
		set {
			m_EventNo = value;
		}
	}

	public Game.GameMode GameMode {
		get {
			return this.m_gameMode;
		}
		set {
			m_gameMode = value;
		}
	}

	public string PickupObject {
		get {
			return this.m_pickupObject;
		}
		set {
			m_pickupObject = value;
		}
	}
}
