/*
 * Keeps the achievement progress saved in SavedGameState in step with Google Play Games
 * achievements through Unity's Social API. A single persistent instance activates the platform,
 * authenticates, and loads a table that maps achievement enum names to platform IDs from a text
 * resource. Local grants record 100 percent and report it to the platform. When the remote
 * achievements load, each one is reconciled in both directions. TestAchievement works out from
 * saved state whether an achievement is earned, and DoAchievementSideEffect applies the reward for
 * one earned elsewhere.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Abyss;

/// <summary>
/// Parses one line of the form achievement name, comma, platform ID; a line with no comma throws on
/// split[1].
/// </summary>
public class AchievementLookup
{
	public string achievementID;
	public string googleID;

    public AchievementLookup(string desc)
    {
		string[] split = desc.Split(new char[]{','});
        achievementID = split[0];
        googleID = split[1];
    }
}

public class SocialSyncManager : MonoBehaviour
{
	public static SocialSyncManager instance;
	
	bool askedForAchievements = false;
	bool gotAchievements = false;
    bool everAuthenticated = false;

	List<AchievementLookup> m_achievementLookups = new List<AchievementLookup>();
	
	/// <summary>
	/// The first instance becomes instance and survives scene loads; later instances destroy
	/// themselves. In the editor Initialise is skipped, so the lookup table stays empty.
	/// </summary>
	void Awake()
    {
        // set up static reference
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
            // EDITOR: iTunes connect and Google Play don't work in the editor.
			if (!Application.isEditor)
				Initialise ();
        } else {
            // this is a second instance, so destroy it
            Destroy(gameObject);
        }
    }
	
	/// <summary>
	/// AddToAchievement with increment and target both 1 stores exactly 100, and then the platform
	/// is told.
	/// </summary>
	public void GiveAchievement(Achievement achievement)
	{
		if (achievement == Achievement.none)
			return;

		// Don't accrue if we have it
		if (SavedGameState.GetAchievement(achievement) >= 100)
			return;

		SavedGameState.AddToAchievement(achievement, 1, 1);
		ReportAchievement(achievement.ToString());
	}
	
	public void GiveAchievement(string achievementId)
	{
		GiveAchievement(ParseEnum<Achievement>.From(achievementId));
	}
	
	/// <summary>
	/// Reports only on the call that first reaches 100; an achievement that is already complete
	/// returns at once without saving.
	/// </summary>
	public float AddToAchievement(Achievement achievement, int increment, int target)
	{
		float current = SavedGameState.GetAchievement(achievement);
		if (current >= 100)
			return current;
			
		float progress = SavedGameState.AddToAchievement(achievement, increment, target);
		if (progress >= 100)
			ReportAchievement(achievement.ToString());

		return progress;
	}
	
	// Returns success
	public bool CheckAchievements()
	{
		bool madeProgress = false;
		foreach (Achievement achievement in Enum.GetValues(typeof(Achievement)))
		{
			bool done = (SavedGameState.GetAchievement(achievement) >= 100);
			if (!done)
			{
				bool success = TestAchievement(achievement);
				if (success)
				{
					GiveAchievement(achievement);
					madeProgress = true;
				}
			}
		}
		
		return madeProgress;
	}
	
	public void ShowGameServicesUI()
	{
		Common.logDebug("ShowGameServicesUI");
		Social.ShowAchievementsUI();
	}
	
	void ReportAchievement(string achievementId)
	{
		// YAY!
		string platformId = PlatformIdFromAchievement(achievementId);

		Common.logDebug("Reporting achievement " + achievementId);
		Social.ReportProgress(platformId, 100, OnReportedProgress);
	}

	/// <summary>
	/// If the platform shows an achievement complete but it is not earned locally, the reward is
	/// applied and it is marked locally. If it is earned locally but not complete on the platform,
	/// it is reported. askedForAchievements is cleared only after a non-null result.
	/// </summary>
	void OnGotAchievements (IAchievement [ ] achievements)
	{
		// if achievements = null, it failed
		if (achievements == null)
			return;

		Common.logDebug("OnGotAchievements");
		
		gotAchievements = true;
		
		foreach (IAchievement achievement in achievements) 
        {
            string achievementId = AchievementFromPlatformId(achievement.id);
            Achievement enumeration = ParseEnum<Achievement>.From(achievementId);

			if (enumeration == Achievement.none)
			{
				Debug.LogError(achievementId + " is not an Achievement");
			} 
			else
			{
				bool earnedLocally = TestAchievement(enumeration);
				if (achievement.completed && !earnedLocally)
				{ 
					DoAchievementSideEffect(enumeration);
					SavedGameState.AddToAchievement(enumeration, 1, 1);
					Common.logDebug("Got achievement " + achievementId);
				} 
				else if (earnedLocally && !achievement.completed)
				{
					ReportAchievement(achievementId);
				}
			}
        }
		
        askedForAchievements = false;
    }

	/// <summary>
	/// An achievement already complete locally counts as earned. The Spend thresholds compare
	/// lifetime Spent, and Tut_1 needs at least one star on level "504".
	/// </summary>
	bool TestAchievement(Achievement achievement)
	{
		bool done = SavedGameState.GetAchievement(achievement) >= 100;
		if (done)
			return true;

		switch (achievement)
		{
		case Achievement.Winx_Bloom:
			return SavedGameState.FairyIsUnlocked(WinxFairy.Bloom);
		case Achievement.Winx_Stella:
			return SavedGameState.FairyIsUnlocked(WinxFairy.Stella);
		case Achievement.Winx_Flora:
			return SavedGameState.FairyIsUnlocked(WinxFairy.Flora);
		case Achievement.Winx_Musa:
			return SavedGameState.FairyIsUnlocked(WinxFairy.Musa);
		case Achievement.Winx_Tecna:
			return SavedGameState.FairyIsUnlocked(WinxFairy.Tecna);
		case Achievement.Buy_Gems:
			return SavedGameState.EverPaid;
		case Achievement.Spend_1:
			return SavedGameState.Spent > 50000;
		case Achievement.Spend_2:
			return SavedGameState.Spent > 100000;
		case Achievement.Spend_3:
			return SavedGameState.Spent > 250000;
		case Achievement.Tut_1:
			return SavedGameState.GetNumStarsForLevel("504") >= 1;
		}
		
		return false;
	}

	/// <summary>
	/// Uses BuyFairy with price 0 so the fairy is granted free; BuyFairy does nothing if the fairy
	/// is already unlocked.
	/// </summary>
	void DoAchievementSideEffect(Achievement achievement)
	{
		switch (achievement)
		{
		case Achievement.Winx_Bloom:
			SavedGameState.BuyFairy(WinxFairy.Bloom, 0);
			break;
		case Achievement.Winx_Stella:
			SavedGameState.BuyFairy(WinxFairy.Stella, 0);
			break;
		case Achievement.Winx_Flora:
			SavedGameState.BuyFairy(WinxFairy.Flora, 0);
			break;
		case Achievement.Winx_Musa:
			SavedGameState.BuyFairy(WinxFairy.Musa, 0);
			break;
		case Achievement.Winx_Tecna:
			SavedGameState.BuyFairy(WinxFairy.Tecna, 0);
			break;
		case Achievement.Unlock_Lite:
			SavedGameState.FullVersion = true;
			break;
		}
	}

	/// <summary>
	/// Loads achievements only once per session: skipped after a successful load or while a request
	/// is pending.
	/// </summary>
	void OnAuthenticate(bool success)
	{
		Common.logDebug("Social authenticated: " + success);
		
        if (success && !gotAchievements && !askedForAchievements)
        {
            if (!everAuthenticated)
            {
                everAuthenticated = true; //now never reset it to false
            }

            Common.logDebug("Loading achievements");
            askedForAchievements = true;
            Social.LoadAchievements(OnGotAchievements);
        }
    }

    /// <summary>
    /// Reloads achievements on every scene load while authenticated, without checking the request
    /// flags.
    /// </summary>
    void OnLevelWasLoaded(int levelIndex)
    {
        if (Social.localUser.authenticated)
        {
            Social.LoadAchievements(OnGotAchievements);
        }
    }
		
	void OnReportedProgress (bool success)
	{
		if (!success) 
			Debug.LogError("Failed to report achievement");
	}
	
	/// <summary>
	/// Reads lines until the end of the resource or the first empty line, turning each into an
	/// AchievementLookup.
	/// </summary>
	void Initialise()
	{
		// Activate the Google Play Games platform
		GooglePlayGames.PlayGamesPlatform.Activate();

		if(!Social.localUser.authenticated)
		{
			// Authenticate and register a ProcessAuthentication callback
			// This call needs to be made before we can proceed to other calls in the Social API
			Social.localUser.Authenticate(OnAuthenticate);
		}

		TextAsset achievementData = Resources.Load<TextAsset>("textfiles/gp_achievements");
		StringReader reader = new StringReader(achievementData.text);
		while(true)
		{
			string entry = reader.ReadLine();
			if(entry == null || entry.Length == 0)
			{
				break;
			}
			m_achievementLookups.Add(new AchievementLookup(entry));
		}
	}
		
	/// <summary>
	/// Linear search that returns string.Empty when no entry matches; ReportAchievement then passes
	/// that on.
	/// </summary>
	string PlatformIdFromAchievement(string achievementId)
	{
        for (int i = 0; i < m_achievementLookups.Count; ++i)
        {
            if (achievementId == m_achievementLookups[i].achievementID)
            {
                return m_achievementLookups[i].googleID;
            }
        }
        return string.Empty;
	}
	
	string AchievementFromPlatformId(string googleId)
	{
        for (int i = 0; i < m_achievementLookups.Count; ++i)
        {
            if (googleId == m_achievementLookups[i].googleID)
            {
                return m_achievementLookups[i].achievementID;
            }
        }
        return string.Empty;
	}
}
