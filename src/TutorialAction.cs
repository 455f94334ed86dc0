/*
 * Applies one tutorial action from its template as soon as it is constructed, acting on the scene
 * or on the TutorialManager of the root object. If the template asks, it hides a shown animation
 * or popup while the game is paused, and shutDown undoes the effect. TutorialEvent builds one per
 * template action, calls update each frame while the event runs and calls shutDown when it
 * completes. Each effect set here has its counterpart in shutDown.
 */
using UnityEngine;
using System.Collections.Generic;

public class TutorialAction
{
	private TutorialActionTemplate m_tutorialActionTemplate;
	private GameObject m_animationObject;
	private GameObject m_popupObject;
	private float m_timeScale;
	private GameObject m_rootObject;
	/// <summary>
	/// True while a HideOnPause action is hidden by a pause, so update changes visibility only when
	/// the mode switches.
	/// </summary>
	private bool m_hidden;
	
	public TutorialAction (GameObject rootObject, TutorialActionTemplate tutorialActionTemplate)
	{
		m_tutorialActionTemplate = tutorialActionTemplate;
		m_rootObject = rootObject;
		
		
		switch(m_tutorialActionTemplate.ActiveActionType)
		{
				
			case(TutorialActionTemplate.ActionType.Animation):
				m_animationObject = Common.Find(m_rootObject, m_tutorialActionTemplate.ActionAnimation, true);
				m_animationObject.SetActive(true);
				break;
			case(TutorialActionTemplate.ActionType.SlowTime):
				// Time.timeScale is global, so the slowdown affects the whole game until shutDown
				// restores 1.
				Time.timeScale = m_tutorialActionTemplate.TimeScale;
				break;
			case(TutorialActionTemplate.ActionType.LockControl):
				rootObject.GetComponent<TutorialManager>().m_controlLocked = m_tutorialActionTemplate.LockControl;
				break;
			case(TutorialActionTemplate.ActionType.StopGame):
				m_rootObject.GetComponent<TutorialManager>().m_gameStopped = true;
				break;
			case(TutorialActionTemplate.ActionType.HideButtons):
				// Button names are appended, so two active HideButtons actions can list the same
				// name; shutDown removes one occurrence per listed name.
				m_rootObject.GetComponent<TutorialManager>().m_hiddenButtons.AddRange(m_tutorialActionTemplate.HideButtons);
				break;
			case(TutorialActionTemplate.ActionType.FreeRevive):
				m_rootObject.GetComponent<TutorialManager>().m_freeRevive = true;
				break;
			case(TutorialActionTemplate.ActionType.FreeExtraLife):
				m_rootObject.GetComponent<TutorialManager>().m_freeExtraLife = true;
				break;
			case(TutorialActionTemplate.ActionType.Popup):
				m_popupObject = Common.Find(m_rootObject, "TutorialPopup", true);
				m_popupObject.SetActive(true);	
				// The popup's children PopupSprite, PopupTitle, PopupDescription and
				// btnpopupDismiss must exist, because the FindChild results are used without null
				// checks.
				UISprite popupSprite = m_popupObject.transform.FindChild("PopupSprite").GetComponent<UISprite>();
				popupSprite.spriteName =  m_tutorialActionTemplate.PopupImage;
				float fWidth = popupSprite.GetAtlasSprite().width;
				float fHeight = popupSprite.GetAtlasSprite().height;
				// Sprite size is the atlas size scaled by Screen.height/768. For example, a
				// 300x200 atlas sprite on a 1536-pixel-high screen becomes 600x400, truncated to
				// int.
				popupSprite.height = (int)(fHeight*Screen.height/768.0f);
				popupSprite.width = (int)(fWidth*Screen.height/768.0f);
				m_popupObject.transform.FindChild("PopupTitle").GetComponent<UILabel>().text = Localization.Get(m_tutorialActionTemplate.PopupTitle);
				m_popupObject.transform.FindChild("PopupDescription").GetComponent<UILabel>().text = Localization.Get(m_tutorialActionTemplate.PopupDescription);
				// Adds a handler every time a popup action is built; shutDown removes it again.
				EventDelegate.Add(m_popupObject.transform.FindChild("btnpopupDismiss").GetComponent<UIButton>().onClick, new EventDelegate(popupDismissed));
				break;
		    case (TutorialActionTemplate.ActionType.BossCantMove):
                m_rootObject.GetComponent<TutorialManager>().m_bossCantMove = true;
                break;
			
		}
	}
	
	/// <summary>
	/// Reports the dismiss as a ButtonPressed=PopupDismissed event, which a PressedButton end
	/// condition can match.
	/// </summary>
	public void popupDismissed()
	{
		m_rootObject.GetComponent<TutorialManager>().pressedButton("PopupDismissed");
		Common.logDebug("popupDismassed");
	}

	internal void update (Game.GameMode gameMode)
	{
		// Hides only on the first paused frame, since m_hidden then blocks repeats; only Animation
		// and Popup actions have something to hide.
		if(gameMode==Game.GameMode.Paused && m_tutorialActionTemplate.HideOnPause && m_hidden==false)
		{
			Common.logDebug("hide");
			m_hidden=true;
			
			switch(m_tutorialActionTemplate.ActiveActionType)
			{
			case(TutorialActionTemplate.ActionType.Animation):
				m_animationObject.SetActive(false);
				break;
			case(TutorialActionTemplate.ActionType.Popup):
				m_popupObject.SetActive(false);
				break;
			}
		}
		else if(gameMode!=Game.GameMode.Paused && m_hidden && m_tutorialActionTemplate.HideOnPause)
		{
			Common.logDebug("unhide");
			m_hidden=false;
			
			switch(m_tutorialActionTemplate.ActiveActionType)
			{
			case(TutorialActionTemplate.ActionType.Animation):
				m_animationObject.SetActive(true);
				break;
			case(TutorialActionTemplate.ActionType.Popup):
				m_popupObject.SetActive(true);
				break;
			}
		}
	}
	
	internal void shutDown ()
	{
		// Reverses what the constructor did for the same action type; Animation and Popup also
		// drop their object references.
		switch(m_tutorialActionTemplate.ActiveActionType)
		{
			case(TutorialActionTemplate.ActionType.Animation):
				Common.logDebug("destroyed " + m_animationObject);
				m_animationObject.SetActive(false);
				m_animationObject=null;
				break;
			case(TutorialActionTemplate.ActionType.SlowTime):
				Time.timeScale = 1;
				break;
			case(TutorialActionTemplate.ActionType.LockControl):
				// -1 is the value TutorialManager starts with and that its reset restores.
				m_rootObject.GetComponent<TutorialManager>().m_controlLocked = -1;
				break;
			case(TutorialActionTemplate.ActionType.StopGame):
				m_rootObject.GetComponent<TutorialManager>().m_gameStopped = false;
				break;
			case (TutorialActionTemplate.ActionType.BossCantMove):
                m_rootObject.GetComponent<TutorialManager>().m_bossCantMove = false;
                break;
			case(TutorialActionTemplate.ActionType.HideButtons):
				TutorialManager tutorialManager = m_rootObject.GetComponent<TutorialManager>();
				for(int i=0;i<m_tutorialActionTemplate.HideButtons.Count;i++)
				{
					tutorialManager.m_hiddenButtons.Remove( m_tutorialActionTemplate.HideButtons[i] );
				}
				tutorialManager.m_game.hideTutorialButtons();
				break;
			case(TutorialActionTemplate.ActionType.FreeRevive):
				m_rootObject.GetComponent<TutorialManager>().m_freeRevive = false;
				break;
			case(TutorialActionTemplate.ActionType.FreeExtraLife):
				m_rootObject.GetComponent<TutorialManager>().m_freeExtraLife = false;
				m_rootObject.GetComponent<TutorialManager>().m_game.updateVisibleLives();
				break;
			
			case(TutorialActionTemplate.ActionType.Popup):
				Common.logDebug("destroyed " + m_popupObject);
				m_popupObject.transform.FindChild("btnpopupDismiss").GetComponent<UIButton>().onClick.Remove(new EventDelegate(popupDismissed));
				m_popupObject.SetActive(false);
			m_popupObject = null;
			break;
		}
	}

}
