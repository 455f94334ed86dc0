/*
 * Drives the active tutorials for the loaded scene. Update first waits for initialisation; in the
 * Game scene this also needs the GameController's Game to reach PostLoading. After that, each
 * frame it passes game mode, progress and the queued events to every tutorial, then clears the
 * queue, so an added event is seen by only one update. TutorialAction writes the public flags and
 * lists here.
 */
using UnityEngine;
using System.Collections.Generic;

public class TutorialManager : MonoBehaviour 
{
	public float m_distanceTravelled;
	public List<string> m_eventQueue = new List<string>();
	public List<Tutorial> m_tutorials;
	public bool m_initialised;
	public int m_controlLocked = -1;
	public Game m_game;
	public bool m_gameStopped = false;
	public List<string> m_hiddenButtons = new List<string>();
	public bool m_freeRevive = false;
	public bool m_freeExtraLife = false;
	public bool m_bossCantMove;
	
	private void Start () 
	{

	}
	
	public void Initialise()
	{
		Common.logDebug("initialise tutorial manager");
		Update();
	}
	
	private void Update()
	{
		if(m_initialised==false)
		{
			string completedTutorials = SavedGameState.Tutorials;
			if(Application.loadedLevelName == "Game")
			{
				m_game = GameObject.Find ("GameController").GetComponent<Game>();
				if(m_game.CurrentLoadingPhase == Game.LoadingPhase.PostLoading)
				{
					
					// Game-scene tutorials are filtered by the current level number; other scenes
					// use level 0.
					m_tutorials = Common.TutorialTemplateManager.getTutorials(Application.loadedLevelName, completedTutorials, m_game.m_levelNo);
					
					m_initialised=true;
				}
			}
			else
			{
				m_tutorials = Common.TutorialTemplateManager.getTutorials(Application.loadedLevelName, completedTutorials);
				
				m_initialised=true;
			}
		}
		else
		{
			if(m_tutorials.Count>0)
			{
			
				// Outside the Game scene, progress stays 0 and the mode stays NA.
				float progress=0;
				Game.GameMode gameMode = Game.GameMode.NA;
				
				if(Application.loadedLevelName == "Game")
				{
					gameMode = m_game.CurrentGameMode;
					progress = m_game.CurrentProgress;
					m_distanceTravelled = progress; 
				}
				
				for(int j=0;j<m_tutorials.Count;j++)
				{
					m_tutorials[j].update(this.gameObject, gameMode, progress, m_eventQueue);
				}
				
				m_eventQueue.Clear();
			}
		}
		
	}
	
	internal void addEvent (string eventdets)
	{
		// Events are discarded when there are no tutorials, so the queue cannot grow unread.
		if(m_tutorials.Count>0)
		{
			this.m_eventQueue.Add(eventdets);
		}
	}



	internal void pressedButton (string buttonName)
	{
		addEvent("ButtonPressed="+buttonName);
	}
	
	internal void reset ()
	{
		m_distanceTravelled = 0;
		m_eventQueue.Clear ();
		m_controlLocked = -1;
		m_gameStopped = false;
		m_hiddenButtons.Clear();
		m_freeRevive = false;
		for(int i=0; i<m_tutorials.Count; i++)
		{
			m_tutorials[i].reset();
		}
		// Update runs once right away, so the tutorials see the cleared state in the same frame.
		Update();
	}

	internal void FinishedTutorials ()
	{
		for(int i=0;i<m_tutorials.Count;i++)
		{
			m_tutorials[i].finishedTutorial();
		}
	}

	internal void changeGameMode (Game.GameMode newMode)
	{
		addEvent("ChangedGameMode="+newMode);
	}

	internal void pickedUp (string pickup)
	{
		addEvent("PickedUp="+pickup);
	}
}
