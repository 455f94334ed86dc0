/*
 * Facebook connect button for the main menu. Start finds or creates the FacebookManager on the
 * WebServiceManager object and fills the reward popup text. Update then shows or hides the button
 * from the manager's state. Elsewhere, or without that object, the button hides itself.
 */
using UnityEngine;

public class FacebookButton: MonoBehaviour 
{
	GameObject m_objWebServicesManager;
	FacebookManager m_fbManager;
	
	public GameObject m_popup;
	bool m_enabled = true;
	
	void Start () 
	{
		m_objWebServicesManager = GameObject.Find("WebServiceManager");
		if (m_objWebServicesManager != null && Application.loadedLevelName == "MainMenu") // if not, there's a network error, so don't init FB manager
		{
			
			m_fbManager = m_objWebServicesManager.GetComponent<FacebookManager>();
			
			// A manager is added only when a saved access token exists; otherwise creation waits
			// for connectPressed.
			if (m_fbManager == null)
			{
				if (SavedGameState.FBAccessToken != string.Empty)
				{
					Common.logDebug("fb manager is null, creating one");
					m_fbManager = m_objWebServicesManager.AddComponent<FacebookManager>();
				}
				else
					Common.logDebug("no facebook token");
			}
			
			// Update the message we have with the points
			if (m_popup != null)
			{
				GameObject textObj = Common.Find(gameObject, "lblFacebookText", true);
				UILabel lblText = null;
				if (textObj != null)
					lblText = textObj.GetComponent<UILabel>();
					
				GameObject titleObj = Common.Find(gameObject, "lblFacebookTitle", true);
				UILabel lblTitle = null;
				if (titleObj != null)
					lblTitle = titleObj.GetComponent<UILabel>();
				
				string title = string.Empty ;
				string text = string.Empty;
				
				title= Localization.Get("FACEBOOK_POPUP_TITLE");
				
				text= Localization.Get("FACEBOOK_POPUP_TEXT");
				
				if (lblText != null)
				{
					// The localized text is a format string whose first placeholder gets the
					// reward amount.
					lblText.text = string.Format(text, Common.FACEBOOK_REWARD);
				}
				
				if (lblTitle != null)
					lblTitle.text = title;
			}
		}
		else
		{
			gameObject.SetActive(false);
		}		
	}
	
	void Update()
	{
		if (m_fbManager != null)
		{
			if (m_fbManager.CurrentState == FacebookManager.State.Failed)
			{
				Debug.Log("login failed");
				m_fbManager.CurrentState = FacebookManager.State.NotStarted;
				// A failed login resets the state to NotStarted and clears the stored token, so
				// the next frame re-enables the button and a retry starts fresh.
				SavedGameState.FBAccessToken = string.Empty; // clear that we've got an access token because something went wrong
				enable(true);
			}
			else if (m_fbManager.CurrentState == FacebookManager.State.NotStarted)
			{
				enable(true);
			}
			else
			{
				// Any in-progress or completed state hides the button.
				enable(false);
			}
		}
	}
	
	public void showPopup()
	{
		// The explanatory popup is only for players who have not yet had the reward; others
		// connect directly.
		if (!SavedGameState.FBHadReward)
		{
			m_popup.SetActive(true);
		}
		else
		{
			connectPressed();
		}
	}
	
	public void hidePopup()
	{
		m_popup.SetActive(false);
	}
	
	public void connectPressed()
	{
		// An existing manager is re-initialised; otherwise one is added to the WebServiceManager
		// object.
		if (m_fbManager != null)
			m_fbManager.Initialise();
		else
			m_fbManager = m_objWebServicesManager.AddComponent<FacebookManager>();
		
		hidePopup();
	}
	
	private void enable(bool enable)
	{
		// A couple of if checks to test whether it's ok to edit
		if (enable && !m_enabled)
		{
			m_enabled = true;
			gameObject.GetComponent<UISprite>().enabled = true;
			gameObject.GetComponent<UIButton>().enabled = true;
		}
		else if (!enable && m_enabled)
		{
			m_enabled = false;
			gameObject.GetComponent<UISprite>().enabled = false;
			gameObject.GetComponent<UIButton>().enabled = false;
		}
	}
}
