/*
 * Parses one tutorial action from a JSON object: its ActionType, the parameters that type needs,
 * and an optional hide-on-pause flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Boomlagoon.JSON;

public class TutorialActionTemplate
{
	/// <summary>
	/// SlowTime is fixed at 2, so the later members count up from there and no member has the value
	/// 1.
	/// </summary>
	public enum ActionType
	{
		Animation,
		SlowTime = 2,
		LockControl,
		StopGame,
		HideButtons,
		FreeRevive,
		FreeExtraLife,
		Popup,
		BossCantMove
	};
	
	string m_actionAnimation;
	ActionType m_actionType;
	float m_timeScale;
	int m_lockControl;
	string m_popupTitle;
	string m_popupImage;
	string m_popupDescription;
	List<string> m_hideButtons = new List<string>();
	bool m_hideOnPause;
	
	public TutorialActionTemplate(JSONObject definition)
	{
		string loadType = definition.GetString("ActionType");
		// Parsing ignores case and throws if the name is not a member.
		m_actionType = (ActionType)Enum.Parse(typeof(ActionType), loadType, true);
		
		// Only the fields for the parsed type are read, and the rest keep their defaults.
		// StopGame, FreeRevive, FreeExtraLife and BossCantMove carry no parameters.
		switch(m_actionType)
		{
		case ActionType.Animation:
			m_actionAnimation = definition.GetString("ActionAnimation");
			break;
		case ActionType.SlowTime:
			m_timeScale = (float)definition.GetNumber("TimeScale");
			break;
		case ActionType.LockControl:
			m_lockControl = (int)definition.GetNumber("LockedTo");
			break;
		case ActionType.HideButtons:
			JSONArray actionButtons = definition.GetArray("ButtonList");
			for(int i = 0; i < actionButtons.Length; i++)
			{
				m_hideButtons.Add(actionButtons[i].Str);
			}
			break;
		case ActionType.Popup:
			m_popupTitle = definition.GetString("Title");
			m_popupDescription = definition.GetString("Description");
			m_popupImage = definition.GetString("Image");
			break;
		}
		
		// Optional; when the key is absent the flag stays false.
		if(definition.ContainsKey("Hide On Pause"))
		{
			m_hideOnPause = definition.GetBoolean("Hide On Pause");
		}
	}

	public string ActionAnimation
	{
		get { return m_actionAnimation; }
		set { m_actionAnimation = value; }
	}	
	public ActionType ActiveActionType
	{
		get { return m_actionType; }
		set { m_actionType = value; }
	}	
	public string PopupTitle
	{
		get { return m_popupTitle; }
		set { m_popupTitle = value; }
	}	
	public string PopupImage
	{
		get { return m_popupImage; }
		set { m_popupImage = value; }
	}	
	public string PopupDescription
	{
		get { return m_popupDescription; }
		set { m_popupDescription = value; }
	}
	public List<string> HideButtons
	{
		get { return m_hideButtons; }
		set { m_hideButtons = value; }
	}	
	public int LockControl
	{
		get { return m_lockControl; }
		set { m_lockControl = value; }
	}	
	public float TimeScale
	{
		get { return m_timeScale; }
		set { m_timeScale = value; }
	}	
	public bool HideOnPause
	{
		get { return m_hideOnPause; }
		set { m_hideOnPause = value; }
	}
}
