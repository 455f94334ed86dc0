/*
 * Drives the Facebook session as a state machine that Update steps through. It calls FB.Init, logs
 * in if no session was restored, requests the player and friends from the Graph API, then
 * downloads their pictures a few at a time. m_profiles holds the player and friend profiles, and
 * m_outstandingPhotos holds those whose picture is still pending. A leaderboard request for all
 * profile ids runs alongside the downloads and sets MaxLevel on matching profiles. The level map's
 * portraits are refreshed once both photos and scores are in, whichever arrives last.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Facebook;
using System.Net.Security;
using System.Net;
using Alnero;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

public class FacebookManager : MonoBehaviour {
	internal const bool FacebookEnabled = true;
	
	public enum State 
	{
		NotStarted,
		Initialising,
		Initialised,
		LoggingIn,
		LoggedIn,
		GettingPlayeerData,
		GettingPhotos,
		GotPhotos,
		Finished,
		Failed
	}
	
	List<FaceBookProfile> m_profiles = new List<FaceBookProfile>();
	List<FaceBookProfile> m_outstandingPhotos = new List<FaceBookProfile>();
	FaceBookProfile m_playersProfile;
	float timeLastPictureRequest;
	/// <summary>
	/// Set through CurrentState so each transition is logged; callbacks move it forward, and Update
	/// acts on the states that need a per-frame step.
	/// </summary>
	State m_currentState;
	/// <summary>
	/// Set when scores arrive before the photos are done, so the GotPhotos case can refresh the
	/// portraits later.
	/// </summary>
	bool m_gotScores = false;
	
	public State CurrentState
	{
		get{return m_currentState;}
		set{m_currentState = value; Common.logDebug("state now " + m_currentState);}
	}
	
	void Start () 
	{
		Common.logDebug("facebook start");

		Initialise();
	}
	
	public void Initialise()
	{
		CurrentState = State.Initialising;

		string accessToken=null;
		// A saved token is passed to FB.Init wrapped in a small object literal; with no saved
		// token, null is passed.
		if(SavedGameState.FBAccessToken != string.Empty)
		{
			accessToken = "{accessToken:'"+SavedGameState.FBAccessToken+"'}";			
		}
		
		FB.Init(OnInitComplete, OnHideUnity, accessToken);
			
		// Sets the process-wide ServicePointManager callback, so it also applies to the
		// HttpWebRequest picture downloads.
		ServicePointManager.ServerCertificateValidationCallback = Validator;
	}
	
	// Update is called once per frame
	void Update () 
	{
		switch(m_currentState)
		{
		// Each of these calls moves the state on by itself, so it runs once rather than every
		// frame.
		case State.Initialised:
			CallFBLogin();
			break;
			
		case State.LoggedIn:
			GetPlayerDetails();
			break;
			
		case State.GettingPhotos:
			int numToDownload = 0;
			// Walks backwards so RemoveAt does not shift entries not yet visited. Unstarted
			// downloads are started here, and the loop stops once more than five are counted in
			// progress, which limits how many start in one frame.
			for(int i = m_outstandingPhotos.Count - 1; i >=0; i--)
			{
				if(m_outstandingPhotos[i].DownloadAttempted)
				{
					if(m_outstandingPhotos[i].updateDownload())
					{
						m_outstandingPhotos.RemoveAt(i);
					}
					else
					{
						numToDownload++;
					}
				}
				else
				{
					m_outstandingPhotos[i].getPicture();
					numToDownload++;
				}
				if(numToDownload> 5)
				{
					break;
				}
			}
			if(m_outstandingPhotos.Count == 0)
			{
				CurrentState = State.GotPhotos;
			}
			break;
			
		case State.GotPhotos:
			// Refreshes here only when gotScores ran before the photos finished; otherwise
			// gotScores has already refreshed the portraits itself.
			if(m_gotScores)
			{
				GameObject lmObject = GameObject.Find("LevelMapManager");
				if(lmObject != null)
				{
					LevelMapManager lmManager = lmObject.GetComponent<LevelMapManager>();
					lmManager.RefreshPortraits();
				}
				m_gotScores = false;
			}
			break;
		}
		
	}
	
	public static bool Validator (object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
	{
	    // Accepts a server certificate only when no SSL policy errors were reported.
	    return sslPolicyErrors == SslPolicyErrors.None;
	}
	
	private void OnInitComplete()
	{
		Common.logDebug("FB.Init completed: Is user logged in? " + FB.IsLoggedIn);

		// A restored session skips the login step and goes straight to fetching player data.
		if(FB.IsLoggedIn)
		{
			CurrentState = State.LoggedIn;
			SavedGameState.FBAccessToken = FB.AccessToken;
		}
		else
		{
			CurrentState = State.Initialised;
		}
	}

	private void OnHideUnity(bool isGameShown) {
		Common.logDebug("Is game showing? " + isGameShown);
	}
	
	public void CallFBLogin() {
		FB.Login("public_profile,email,user_friends,publish_actions", LoginCallback);
		CurrentState = State.LoggingIn;
	}

	void LoginCallback(FBResult result) 
	{
		Common.logDebug("login callback");
		if (result.Error != null)
		{
			Debug.LogError("Error Response:\n" + result.Error);
			CurrentState = State.Failed;
		}
		else if (!FB.IsLoggedIn)
		{
			Debug.LogError("Login cancelled by Player");
			CurrentState = State.Failed;
		}
		else
		{
			Common.logDebug("Login was successful!");
			CurrentState = State.LoggedIn;
			
			// The currency reward and analytics event are given on the first successful login
			// only, tracked by a saved flag.
			if(!SavedGameState.FBHadReward)
			{
				SavedGameState.AddCurrency (Common.FACEBOOK_REWARD, false);
				SavedGameState.FBHadReward = true;

				if(GoogleAnalytics.instance) GoogleAnalytics.instance.LogEvent("Facebook", "FirstLogin", string.Empty, 0);
			}
			
			SavedGameState.FBAccessToken = FB.AccessToken;
		}
	}
	
	public void CallFBLogout()
	{
		FB.Logout();
		CurrentState = State.Failed;
	}
	
	public void GetPlayerDetails()
	{
		FB.API("/me?fields=id,name,first_name,picture,friends.fields(id,name,picture,first_name)", HttpMethod.GET, playerDetailsCallback);
		CurrentState = State.GettingPlayeerData;
	}
	
	/// <summary>
	/// Rebuilds both lists on every call. A failed or empty reply logs the player out, which sets
	/// Failed. The player's own profile comes first in m_profiles, followed by each friend in reply
	/// order.
	/// </summary>
	protected void playerDetailsCallback(FBResult result)
	{
		m_profiles.Clear();
		m_outstandingPhotos.Clear();
		if (!String.IsNullOrEmpty(result.Error) || String.IsNullOrEmpty(result.Text))
		{
			Common.logDebug("Error Response:" + result.Error);
			CallFBLogout();
			return;
		}
		else
		{
			Common.logDebug("Success Response:'" + result.Text+"'");
			Boomlagoon.JSON.JSONObject json = Boomlagoon.JSON.JSONObject.Parse(result.Text);
			m_playersProfile = new FaceBookProfile(json);
			m_profiles.Add(m_playersProfile);
			m_outstandingPhotos.Add(m_playersProfile);
			int numFriends = 0;
			
			if(json.ContainsKey("friends"))
			{
				Boomlagoon.JSON.JSONObject friends = json.GetObject("friends");
				Boomlagoon.JSON.JSONArray friendData = friends.GetArray("data");
				for(int i = 0; i < friendData.Length; i++)
				{
					FaceBookProfile friendProfile = new FaceBookProfile(friendData[i].Obj);
					m_profiles.Add(friendProfile);
					m_outstandingPhotos.Add(friendProfile);
				}
				numFriends = friendData.Length;
			}
			
			if(GoogleAnalytics.instance)
			{
				GoogleAnalytics.instance.LogEvent("Facebook", "Login", string.Empty, numFriends);
			}
		}
		// Photo downloads and the score request start together, and either one may finish first.
		CurrentState = State.GettingPhotos;
		getHighScores();
	}
	
	/// <summary>
	/// Returns the profiles whose MaxLevel equals level exactly; profiles that received no score
	/// keep 0.
	/// </summary>
	public List<FaceBookProfile> getPlayerList(int level)
	{
		List<FaceBookProfile> list = new List<FaceBookProfile>();
		for(int i = 0; i<m_profiles.Count; i++)
		{
			if(m_profiles[i].MaxLevel == level)
			{
				list.Add(m_profiles[i]);
			}
		}
		return list;
	}
	
	public void getHighScores()
	{
		string[] ids = new string[m_profiles.Count];
		for(int i = 0; i< m_profiles.Count; i++)
		{
			ids[i] = m_profiles[i].FacebookID;
		}
		
		WebServiceManager.instance.GetScores(gotScores, "abysslevel", ids);
	}
	
	public void gotScores(IRequest<Boomlagoon.JSON.JSONObject> reply)
	{
		if (reply.Error == null)
		{
			Common.logDebug("Got Facebook Highscores");
			Boomlagoon.JSON.JSONObject jsonResult = reply.Result;
			Debug.LogWarning("result=" + jsonResult.ToString());
			Boomlagoon.JSON.JSONArray scores = jsonResult.GetArray("scores");
			for(int i = 0; i<scores.Length; i++)
			{
				string player = scores[i].Obj.GetString("player");
				int score = (int)scores[i].Obj.GetNumber("score");
				// Only the first profile with a matching id takes the score; scores for ids not in
				// m_profiles are ignored.
				for(int j = 0; j < m_profiles.Count; j++)
				{
					if(m_profiles[j].FacebookID == player)
					{
						m_profiles[j].MaxLevel = score;
						break;
					}
				}
			}
			// If the photos are already done, the portraits are refreshed now; otherwise the flag
			// tells Update's GotPhotos case to do it.
			if(m_currentState == State.GotPhotos)
			{
				GameObject lmObject = GameObject.Find("LevelMapManager");
				if(lmObject != null)
				{
					LevelMapManager lmManager = lmObject.GetComponent<LevelMapManager>();
					lmManager.RefreshPortraits();
				}
			}
			else
			{
				m_gotScores = true;
			}
			
		}
		else
		{
			Debug.LogError("Error in retrieve scores "+reply.Error);
		}
	}
	
	public void postScore(int score)
	{
		// Updates the local copy at once so the map shows it without fetching again; without the
		// player's profile (no login) there is nothing to post.
		if (m_playersProfile == null)
			return;
		m_playersProfile.MaxLevel = score;
		WebServiceManager.instance.PostScore(null, "abysslevel", m_playersProfile.FacebookID, score);
	}
}
