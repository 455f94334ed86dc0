/*
 * Holds the player's progress and converts it to and from a JSON save. The plain constructor sets
 * the values for a fresh game. The JSON constructor starts from those values and overwrites only
 * the keys it finds, so an older save missing a key keeps the default. ToJSON writes the same keys
 * back. Purchased fairies are packed into one bit mask, stars and achievements become nested
 * objects, and fish and spells become arrays.
 */
using System;

using System.Collections.Generic;

using Boomlagoon.JSON;

using Abyss;



// all game state that must be serialized

public class GameState

{

	public WinxFairy Fairy;

	public int Balance;


	// total gold spent

	public int Spent;


	// total amount of gold bought through a transaction

	public int Paid;
	

	/// <summary>
	/// One flag per fairy by index, saved as bit i of the "unlocks" mask.
	/// </summary>
	public bool[] FairiesBought;


	/// <summary>
	/// Star count per level id.
	/// </summary>
	public IDictionary<string,int> LevelStars;

	public string LevelId;

	public int[] Spells;

	public int[] Fish;

	public int MaxHitPoints;

	public string Tutorials;

	public bool HighQuality;
	

	/// <summary>
	/// Progress per achievement; zero values are never saved or loaded.
	/// </summary>
	public Dictionary<Achievement,float> Achievements;

	

	public bool FullVersion;
	
	public int BossUnlocked;
	public int BossTokens;
	public int BossLevel;
	/// <summary>
	/// MinValue until a date is saved; it is stored as text with DateTime.ToString and read back
	/// with TryParse.
	/// </summary>
	public DateTime DateBossReset;
		
	public int HighestFailedLevel;
		
	public int LevelFailCount;
	public int HighestLevelIndex;
	
	public string FBAccessToken;
	public bool HadFacebookReward;
	

	public GameState()

	{

		Fairy = WinxFairy.Aisha;

		Balance = 0;
		
		Spent = 0;


		Paid = 0;


		// Seven slots with only index 1 owned, which matches the default mask 2 the JSON
		// constructor uses.
		FairiesBought = new bool[]{ false, true, false, false, false, false, false };



		LevelStars = new Dictionary<string,int>();


		LevelId = string.Empty;
		

		Spells = new int[4];

		Fish = new int[3];
		

		MaxHitPoints = 2;
		
		Tutorials = string.Empty;
		
		
		FullVersion = true;
		
		HighQuality = DefaultQuality();
		
		Achievements = new Dictionary<Achievement, float>();

		BossTokens = 0;
		
		BossLevel = 0;
		
		DateBossReset = DateTime.MinValue;

		BossUnlocked = 0;
		
		HighestFailedLevel = -1;
		
		LevelFailCount = 0;
		
		HighestLevelIndex = 0;
		
		FBAccessToken = string.Empty;
		
		HadFacebookReward = false;
	}
	
	public GameState(string json) : this()

	{

		// 2 is binary 10, so a save without "unlocks" marks only FairiesBought[1].
		int fairyBits = 2;
		

		
		var save = JSONObject.Parse(json);


		// get total gold spent
		if (save.ContainsKey("spent"))
		{
			// The (int) cast drops any fraction in the stored number.
			Spent = (int)save.GetNumber("spent");
		}


		// get balance
		if (save.ContainsKey("balance"))
		{
			Balance = (int)save.GetNumber("balance");
		}

		
		// get total gold bought through transactions
		if (save.ContainsKey("paid"))
		{
			Paid = (int)save.GetNumber("paid");
		}


		// get fairy bits
		if (save.ContainsKey("unlocks"))
		{
			fairyBits = (int)save.GetNumber("unlocks");
		}

		
		// get current fairy
		if (save.ContainsKey("fairy"))
		{
			Fairy = ParseEnum<WinxFairy>.From(save.GetString("fairy"));
		}

		
		// get current level id
		if (save.ContainsKey("level"))
		{
			LevelId = save.GetString("level");
		}

		
		// get tutorials
		if (save.ContainsKey("tut"))
		{
			Tutorials = save.GetString("tut");
		}

		
		// get quality
		if (save.ContainsKey("qual"))
		{
			HighQuality = save.GetBoolean("qual");
		}

		
		// get version
		if (save.ContainsKey("full"))
		{
			FullVersion = save.GetBoolean("full");
		}

		
		// get highest failed level
		if (save.ContainsKey("hfl"))
		{
			HighestFailedLevel = (int)save.GetNumber("hfl");
		}
		
		
		// get level fail count
		if (save.ContainsKey("fails"))
		{
			LevelFailCount = (int)save.GetNumber("fails");
		}


		// fairies bought
		for (int i = 0; i < FairiesBought.Length; ++i)
		{
			// Example: unlocks 5 (binary 101) marks fairies 0 and 2 as bought; bits beyond the
			// array length are ignored.
			FairiesBought[i] = (fairyBits & (1 << i)) != 0;
		}


		// levels stars
		LevelStars = new Dictionary<string,int>();
		
		if (save.ContainsKey("stars"))
		{
			JSONObject stars = save["stars"].Obj;


			foreach (var entry in stars)
			{
				LevelStars[entry.Key] = (int)entry.Value.Number;
			}
		}

		
		// fish
		if (save.ContainsKey("fish"))
		{
			JSONArray fish = save.GetArray("fish");

			
			for (int i = 0; i < Fish.Length; ++i)
			{
				// Reads exactly Fish.Length entries, whatever length the saved array has.
				Fish[i] = (int)fish[i].Number;
			}
		}


		// spells
		if (save.ContainsKey("spells"))
		{
			JSONArray spells = save.GetArray("spells");


			// Saved entry i goes to Spells[i]; slots beyond the saved length keep 0.
			for (int i = 0; i < spells.Length; ++i)
			{
				Spells[i] = (int)spells[i].Number;
			}
		}
		
		
		// max hitpoints
		if (save.ContainsKey("mhp"))
		{
			MaxHitPoints = (int)save.GetNumber("mhp");
		}

		
		
		// achievements
		if (save.ContainsKey("ach"))
		{
			JSONObject achievements = save["ach"].Obj;


			foreach (var entry in achievements)
			{
				// ParseEnum turns names it cannot parse into the enum's default value; entries
				// that are None or zero are skipped.
				var ach = ParseEnum<Achievement>.From(entry.Key);

				
				var value = (float)entry.Value.Number;
				

				if (value != 0 && ach != Achievement.None)
				{
					Achievements[ach] = value;
				}
			}
		}
		
		// Boss Stuff
		if (save.ContainsKey("BossTokens"))
		{
			BossTokens = (int)save.GetNumber("BossTokens");
		}
		if (save.ContainsKey("BossUnlocked"))
		{
			BossUnlocked = (int)save.GetNumber("BossUnlocked");
		}
		if (save.ContainsKey("BossDateStr"))
		{
			string dateStr = save.GetString("BossDateStr");
			DateBossReset = DateTime.MinValue;
			// TryParse sets DateBossReset to DateTime.MinValue when the text does not parse.
			DateTime.TryParse(dateStr, out DateBossReset);			
		}
		if (save.ContainsKey("BossLevel"))
		{
			BossLevel = (int)save.GetNumber("BossLevel");
		}
	
		if (save.ContainsKey("highest level"))
		{
			HighestLevelIndex = (int)save.GetNumber("highest level");
		}

		// get FB Token
		if (save.ContainsKey("FB Access Token"))
		{
			FBAccessToken = save.GetString("FB Access Token");
		}
		
		// Had Facebook Reward
		if (save.ContainsKey("Had Facebook Reward"))
		{
			HadFacebookReward = save.GetBoolean("Had Facebook Reward");
		}
	}
	
	private bool DefaultQuality()
	{
		return true;
	}
	
	public string ToJSON()

	{

		int fairyBits = 0;


		for (int i = 0; i < FairiesBought.Length; ++i)

		{

			if (FairiesBought[i])
			{
				
				// i & 31 keeps the shift inside an int's 32 bits; with fairies 1 and 2 bought the
				// mask is 2 | 4 = 6.
				fairyBits |= 1 << (i & 31);

			}

		}
		
		// Each key must match what the JSON constructor reads, or that value is lost on reload.
		JSONObject save = new JSONObject
		{
			{

				"spent", Spent
			},
			{

				"balance", Balance
			},
			{

				"paid", Paid
			},
			{

				"unlocks", fairyBits
			},
			{

				"fairy", Fairy.ToString()
			},
			{

				"level", LevelId
			},
			{

				"mhp", MaxHitPoints
			},
			{
				
				"tut", Tutorials
			},

			{
				
				"qual", HighQuality
			},

			{
				
				"full", FullVersion
			},
			{"BossTokens", BossTokens},
			{"BossUnlocked", BossUnlocked},
			{"BossDateStr", DateBossReset.ToString()},
			{"BossLevel", BossLevel},
			{
				"hfl", HighestFailedLevel
			},

			{
				"fails", LevelFailCount
			},
			
			{
				"highest level", HighestLevelIndex
			},
			{"FB Access Token", FBAccessToken},
			{"Had Facebook Reward", HadFacebookReward}
		};



		JSONObject stars = new JSONObject();


		foreach (var key in LevelStars.Keys)
		{
			stars[key] = LevelStars[key];
		}

		save["stars"] = stars;





		JSONArray fish = new JSONArray();


		foreach (var f in Fish)
		{
			fish.Add(new JSONValue(f));
		}

		save["fish"] = fish;





		JSONArray spells = new JSONArray();


		foreach (var spell in Spells)
		{
			spells.Add(new JSONValue(spell));
		}

		save["spells"] = spells;
		
		
		
		// With no achievements the "ach" key is left out, and loading then leaves Achievements
		// empty.
		if (Achievements.Count > 0)
		{
			JSONObject achievements = new JSONObject();

			
			foreach (var pair in Achievements)
			{
				var value = pair.Value;
				

				if (value == 0)
				{
					continue;
				}
				

				achievements[pair.Key.ToString()] = value;
			}

			save["ach"] = achievements;
		}
		

		return save.ToString();
	}

}
