/*
 * Keeps one in-memory GameState for the whole game and mirrors it to PlayerPrefs as JSON. Most
 * getters call Load on first use, and most setters and purchases call Save straight away, so each
 * change is written at once. Purchases check the price against Balance, deduct it and add it to
 * Spent. They then go through OnBalanceChanged, which saves and raises BalanceChanged. Load
 * accepts the stored JSON only if its check value matches Signature of that data, and otherwise
 * starts from an empty state. Level stars are kept as three-bit masks, with -1 marking a level
 * that is unlocked but not yet played.
 */
using System;
using Abyss;
using UnityEngine;
using System.Linq;
using System.Text;

public static class SavedGameState
{
	/// <summary>
	/// Upper bound for MaxHitPoints, enforced by BuyExtraLife.
	/// </summary>
	public const int MaxLivesLimit = 4;
	
	/// <summary>
	/// Sentinel that UnlockLevel stores in LevelStars; the star readers treat it as unlocked with
	/// no stars earned.
	/// </summary>
	const int NeverPlayedLevel = -1;

	/// <summary>
	/// Shared by every member and replaced as a whole by Load, LoadJSON and ResetEverything.
	/// </summary>
	static GameState state;
	static bool loadedLocally; // have we tried reading the local data yet?
	/// <summary>
	/// Raised by OnBossTokenChanged with the new token total, after the change has been saved.
	/// </summary>
	public static Action<int> BossTokensChanged;
	public static Action<bool> QualityChanged;
	public static System.Action UnlockedFullVersion;
	/// <summary>
	/// Raised at the end of every Save, including the saves that purchases and setters trigger.
	/// </summary>
	public static Action SavedChanges;
	
	/// <summary>
	/// Raised by OnBalanceChanged with the new Balance, after saving.
	/// </summary>
	public static Action<int> BalanceChanged = null;

	/// <summary>
	/// The getter loads on first access; the setter saves immediately.
	/// </summary>
	public static WinxFairy LastSelectedFairy
	{
		get
		{
			if (!loadedLocally)
				Load();

			return state.Fairy;
		}
		set
		{
			state.Fairy = value;
			Save();
		}
	}

	public static string LastSelectedLevel
	{
		get
		{
			if (!loadedLocally)
				Load();

			return state.LevelId;
		}
		set
		{
			state.LevelId = value;
			Save();
		}
	}

	public static string FBAccessToken
	{
		get
		{
			if (!loadedLocally)
				Load();
			return state.FBAccessToken;
		}
		set
		{
			state.FBAccessToken = value;
			Save();
		}
	}

	public static bool FBHadReward 
	{
		get
		{
			if (!loadedLocally)
				Load();
			return state.HadFacebookReward;
		}
		set
		{
			state.HadFacebookReward = value;
			Save();
		}
	}

	//	Use with caution!
	//	This is not part of the saved state.
	//  It's actually used to remember which level we're doing from the map.
	static int selectedLevelIndex;

	/// <summary>
	/// Lives only in memory and is never saved or loaded.
	/// </summary>
	public static int SelectedLevelNumber {
		get { return selectedLevelIndex; }
		set { selectedLevelIndex = value; }
	}

	public static int Balance {
		get {
			if (!loadedLocally)
				Load();
			return state.Balance;
		}
	}

	public static int Spent {
		get {
			if (!loadedLocally)
				Load();
			return state.Spent;
		}
	}

	/// <summary>
	/// A negative amount lowers Balance. Saving and BalanceChanged happen only for a non-zero
	/// amount, so adding 0 writes nothing. Returns the resulting Balance.
	/// </summary>
	public static int AddCurrency(int amount, bool paidWithCash = false)
	{
		if (!loadedLocally)
			Load();

		state.Balance += amount;

		// if paidWithCash then note that we EverPaid
		if (paidWithCash)
		{
			// Paid is what makes EverPaid true.
			state.Paid += amount;
		}
		if (amount != 0)
			OnBalanceChanged();

		return state.Balance;
	}

	/// <summary>
	/// A zero amount skips both the save and BossTokensChanged.
	/// </summary>
	public static int AddBossTokens(int amount)
	{
		if (!loadedLocally)
			Load();

		state.BossTokens += amount;

		if (amount != 0)
			OnBossTokenChanged();
			
		return state.BossTokens;
	}

	public static bool EverPaid {
		get {
			return state.Paid > 0;
		}
	}

	/// <summary>
	/// WinxFairy.None is never unlocked; other values index FairiesBought by their numeric value.
	/// </summary>
	public static bool FairyIsUnlocked(WinxFairy who) {
		if (!loadedLocally)
			Load();

		if (who == WinxFairy.None)
			return false;

		return state.FairiesBought[(int)who];
	}

	// returns success
	public static bool BuyFairy(WinxFairy who, int price)
	{
		if (price > state.Balance || price < 0)
		{
			return false;
		}
		if (FairyIsUnlocked(who))
		{
			return false;	// already bought
		}

		// take the cash
		state.Balance -= price;
		state.Spent += price;
		state.FairiesBought[(int)who] = true;

		OnBalanceChanged();
		return true;
	}


	// returns number of stars (1, 2, 3) or 0 if completed, but not earned
	public static int GetNumStarsForLevel(string levelId)
	{
		if (!loadedLocally)
			Load();

		if (state.LevelStars.ContainsKey(levelId))
		{
			int starBits = state.LevelStars[levelId];

			if (starBits == NeverPlayedLevel)
				return -1;	// unlocked but never played level returns -1

			return CountStars(starBits);
		}
		else
			return -1;
	}

	/// <summary>
	/// Merges starsAdded into the stored bits, so stars are never removed; starsAdded needs at
	/// least three entries. For example, stored 5 with starsAdded {false,true,false} becomes 7 and
	/// is saved, while repeating the same call changes nothing and skips Save.
	/// </summary>
	public static void SetStarsForLevel(string levelId, bool[] starsAdded)
	{
		bool[] currentStars = GetStarsForLevel(levelId);
		// a first completion, even without stars, is saved too
		bool isNewStarAdded = GetNumStarsForLevel(levelId) < 0;
		// make sure this is additive to what we have earned
		for (int i=0; i<currentStars.Length; i++)
		{
			if (starsAdded[i] && !currentStars[i])
			{
				// reset to true
				currentStars[i] = true;
				isNewStarAdded = true;
			}
		}

		state.LevelStars[levelId] = StarsToBits(currentStars);
		
		if (isNewStarAdded)
		{
			Save();
		}
	}

	/// <summary>
	/// A missing level and the -1 sentinel both read as three false stars.
	/// </summary>
	public static bool[] GetStarsForLevel(string levelId)
	{
		if (!loadedLocally)
			Load();

		int starBits = 0;
		
		if (state.LevelStars.ContainsKey(levelId))
			starBits = state.LevelStars[levelId];

		if (starBits == NeverPlayedLevel)
			starBits = 0;

		return StarsFromBits(starBits);
	}

	/// <summary>
	/// Fails for a level already in LevelStars, whatever its stars, and for a negative or
	/// unaffordable price. On success the level is stored as never played and the price is charged.
	/// </summary>
	public static bool UnlockLevel(string levelId, int price)
	{
		if (!loadedLocally)
			Load();
				
		if (price > state.Balance || price < 0)
		{
			return false;
		}
		if (state.LevelStars.ContainsKey(levelId))
		{
			return false;
		}

		state.LevelStars[levelId] = NeverPlayedLevel;
		state.Balance -= price;
		state.Spent += price;

		OnBalanceChanged();
		return true;
	}



	public static bool LevelIsUnlocked(string levelId)
	{
		if (!loadedLocally)
			Load();

		return state.LevelStars.ContainsKey(levelId);
	}

	public static int MaxLives { get { return state.MaxHitPoints;	} }

	/// <summary>
	/// Capped at MaxLivesLimit: with MaxHitPoints already 4 the call fails and nothing is charged.
	/// </summary>
	public static bool BuyExtraLife(int price)
	{
		if (!loadedLocally)
			Load();

		if (price > state.Balance || price < 0)
		{
			return false;
		}
		
		// limit to 4 lives
		if (state.MaxHitPoints >= MaxLivesLimit)
		{
			return false;
		}

		state.MaxHitPoints++;
		state.Balance -= price;
		state.Spent += price;
		
		OnBalanceChanged();

		return true;
	}

	// returns false if there is a problem using the next life
	public static bool UseExtraLife(int livesNow)
	{
		if (!loadedLocally)
			Load();

		// reduce the save so they can't go back to earlier lives remaining
		if (state.MaxHitPoints > livesNow && state.MaxHitPoints > 2)
		{
			state.MaxHitPoints = livesNow;
			
			Save();

			return true;
		}
		else
		{
			return false;
		}
	}

	// number of crafted spells ready to toss
	public static int SpellCount(int index)
	{
		if (index < 0 || index >= state.Spells.Length)
		{
			return 0;
		}
		return state.Spells[index];
	}
	
	// number of fish ready to toss
	public static int FishCount(int index)
	{
		if (index < 0 || index >= state.Fish.Length)
		{
			return 0;
		}
		return state.Fish[index];
	}
	
	// returns success
	public static bool BuyFish(int index, int price)
	{
		if (price > state.Balance || price < 0)
		{
			return false;
		}
		if (index < 0 || index >= state.Fish.Length)
		{
			return false;
		}
		state.Fish[index]++;
		state.Balance -= price;
		state.Spent += price;
		
		OnBalanceChanged();
		
		return true;
	}
	
	// returns success
	public static bool BuySpell(int index, int price)
	{
		if (price > state.Balance || price < 0)
		{
			return false;
		}
		if (index < 0 || index >= state.Spells.Length)
		{
			return false;
		}
		state.Spells[index]++;
		state.Balance -= price;
		state.Spent += price;
		
		OnBalanceChanged();
		
		return true;
	}
	
	// returns success
	public static bool UseSpell(int index)
	{
		if (index < 0 || index >= state.Spells.Length || state.Spells[index] == 0)
		{
			return false;
		}
		state.Spells[index]--;
		
		Save();
		return true;
	}

	// returns success
	public static bool UseFish(int index)
	{
		if (index < 0 || index >= state.Fish.Length || state.Fish[index] == 0)
		{
			return false;
		}
		state.Fish[index]--;
		
		Save();
		return true;
	}

	public static string Tutorials
	{
		get
		{
			if (!loadedLocally)
				Load();
			return state.Tutorials;
		}
		set
		{
			state.Tutorials = value;
			Save();
		}
	}

	/// <summary>
	/// The setter raises QualityChanged after saving on every set, even when the value is
	/// unchanged.
	/// </summary>
	public static bool HighQuality
	{
		get
		{
			if (!loadedLocally)
				Load();
			return state.HighQuality;
		}
		set
		{
			state.HighQuality = value;
			Save();
			if(SavedGameState.QualityChanged != null)
			{
				SavedGameState.QualityChanged(value);
			}
		}
	}

	public static bool FullVersion
	{
		get
		{
			if (!loadedLocally)
				Load();
			return state.FullVersion;
		}
		set
		{
			// Computed before the assignment, so UnlockedFullVersion fires only on a change from
			// false to true.
			bool unlock = value && !state.FullVersion;
			state.FullVersion = value;
			Save();
			if (unlock && SavedGameState.UnlockedFullVersion != null)
			{
				SavedGameState.UnlockedFullVersion();
			}
		}
	}

	public static DateTime DateBossReset
	{
		get
		{
			if (!loadedLocally)
				Load();
			return state.DateBossReset;
		}
		set
		{
			state.DateBossReset = value;
			Save();
		}
	}

	public static int BossTokens
	{
		get
		{
			if (!loadedLocally)
				Load();
			return state.BossTokens;
		}
		set
		{
			// BossTokensChanged fires only when the value actually differs.
			bool changed = (value != state.BossTokens);
			state.BossTokens = value;
			if(changed)
			{
				SavedGameState.OnBossTokenChanged();
			}
			Save();
		}
	}

	public static int BossLevel
	{
		get
		{
			if (!loadedLocally)
				Load();
			return state.BossLevel;
		}
		set
		{
			state.BossLevel = value;
			Save();
		}
	}
			
	public static int BossLevelUnlocked
	{
		get
		{
			if (!loadedLocally)
				Load();
			return state.BossUnlocked;
		}
		set
		{
			state.BossUnlocked = value;
			Save();
		}
	}
	
	public static int HighestFailedLevelNum
	{
		get
		{
			if (!loadedLocally)
				Load();
			return state.HighestFailedLevel;
		}
	}
	
	public static int HighestLevelIndex
	{
		get
		{
			if (!loadedLocally)
				Load();
			return state.HighestLevelIndex;
		}
		set
		{
			state.HighestLevelIndex = value;
			Save();
		}	
	}

	// count of failed tries for the highest failedlevel
	public static int HighestLevelFailCount
	{
		get
		{
			if (!loadedLocally)
				Load();
			return state.LevelFailCount;
		}
	}

	/// <summary>
	/// Only the highest failed level is tracked. A higher level resets the count to 1, the same
	/// level adds one, and lower levels are ignored without saving. For example, failing 7, 7 and
	/// then 9 leaves level 9 with a count of 1.
	/// </summary>
	public static void CountFailedLevel(int levelnum)
	{
		if (!loadedLocally)
			Load();

		if (levelnum > state.HighestFailedLevel)
		{
			// new highest failed level! 
			state.HighestFailedLevel = levelnum;
			state.LevelFailCount = 1;
			Save();
		}
		else if (levelnum == state.HighestFailedLevel)
		{
			// another try at this level
			state.LevelFailCount++;
			Save();
		}
	}

	public static float GetAchievement(Achievement achievement)
	{
		if (!loadedLocally)
			Load();
		return state.Achievements.ContainsKey(achievement) ? state.Achievements[achievement] : 0.0f;
	}
	
	/// <summary>
	/// Progress is stored as a percentage; it is turned back into a count out of target, clamped,
	/// and turned into a percentage again. For example, stored 40 with target 5 gives a count of 2;
	/// adding 1 gives 3 and stores 60. Reaching the target stores exactly 100, so callers comparing
	/// with &gt;= 100 see it as complete.
	/// </summary>
	public static float AddToAchievement(Achievement achievement, int increment, int target)
	{
		float current = GetAchievement(achievement);
		int count = Mathf.RoundToInt(current * target / 100.0f);
		count = Mathf.Clamp(increment + count, 0, target);
		
		current = (count == target) ? 100 : ((float)count * 100) / target;
		
		state.Achievements[achievement] = current;
		Save();
		
		return current;
	}

	/// <summary>
	/// Replaces state with a fresh GameState and saves through OnBalanceChanged, so the reset is
	/// persisted and listeners see the new balance.
	/// </summary>
	public static void ResetEverything()
	{
		// for debugging only
		state = new GameState();

		OnBalanceChanged();
	}

	public static string ToJSON()
	{
		return state.ToJSON();
	}

	/// <summary>
	/// Writes the JSON, its check value from Signature and the device identifier, then flushes
	/// PlayerPrefs and raises SavedChanges.
	/// </summary>
	public static void Save()
	{
		string data = ToJSON();
		PlayerPrefs.SetString("Game.State", data);
		PlayerPrefs.SetString("Game.Check", Signature(data));
		PlayerPrefs.SetString("Game.Check2", SystemInfo.deviceUniqueIdentifier);
		PlayerPrefs.Save();

		if(SavedGameState.SavedChanges != null)
		{
			SavedGameState.SavedChanges();
		}
	}

	public static void LoadJSON(string json)
	{
		state = new GameState(json);
	}

	/// <summary>
	/// A missing key reads as "{}" and skips the check. Stored data whose Game.Check does not match
	/// is replaced by an empty object, so a GameState is always built. loadedLocally is set only
	/// once state exists.
	/// </summary>
	public static void Load()
	{
		string data = PlayerPrefs.GetString("Game.State", "{}");
		if (data != "{}")
		{
			string check = PlayerPrefs.GetString("Game.Check", string.Empty);
			if (check != Signature(data)) // Signature uses the stored key, so data signed with another device as the key is allowed
			{
				Debug.LogWarning("Rejecting Game.State");
				data = "{}";
			}
		}

		state = new GameState(data);
		loadedLocally = true;

		Common.logDebug("SavedGameState.Load " + state.Balance);
	}

	static void OnBalanceChanged()
	{
		Save();
		if (BalanceChanged != null)
			BalanceChanged(state.Balance);
	}

	internal static void OnBossTokenChanged()
	{
		Save();
		if (SavedGameState.BossTokensChanged != null)
			SavedGameState.BossTokensChanged(state.BossTokens);
	}


	/// <summary>
	/// Takes the key from Game.Check2, falling back to the device identifier, joins it to a fixed
	/// suffix, and passes the bytes with the data to HexDigest.
	/// </summary>
	static string Signature(string data)
	{
		var key = PlayerPrefs.GetString("Game.Check2", SystemInfo.deviceUniqueIdentifier);
		byte[] bytes = Encoding.UTF8.GetBytes(key + "FU");
		return Alnero.WebData.HexDigest(bytes, data);
	}

	/// <summary>
	/// Counts the set bits among the low three and ignores higher bits; for example, 6 (binary 110)
	/// gives 2.
	/// </summary>
	static int CountStars(int starBits)
	{
		switch (starBits & 7)
		{
		case 0: return 0;
		case 1:
		case 2:
		case 4: return 1;
		case 3:
		case 5:
		case 6: return 2;
		default: return 3;	// 7 == 1+2+4
		}
	}

	/// <summary>
	/// Bit i maps to stars[i]; for example, 5 gives {true,false,true}.
	/// </summary>
	static bool[] StarsFromBits(int starBits)
	{
		bool[] stars = new bool[3];
		for (int i = 0; i < 3; i++)
			stars[i] = (starBits & (1 << i)) == (1 << i);
		return stars;
	}

	/// <summary>
	/// Inverse of StarsFromBits; reads only the first three entries.
	/// </summary>
	static int StarsToBits(bool[] stars)
	{
		int starBits = 0;
		for (int i = 0; i < 3; i++)
		{
			if (stars[i])
				starBits |= (1 << i);
		}
		return starBits;
	}
}
