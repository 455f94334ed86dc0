/*
 * Tracks the current experiment and gives each experiment a lasting group number stored in
 * PlayerPrefs under "Experiment." plus the option name. The first lookup picks group 0 or 1 at
 * random and saves it. Later lookups return the saved value until ResolveExperiment overwrites it.
 */
using UnityEngine;




public static class Experiment

{

	/// <summary>
	/// The selected experiment; None means no experiment is running.
	/// </summary>
	public static ExperimentalOption Current;
	
	
	
	public static string CurrentName
	{
		get
		{
			switch (Current)
			{
				case ExperimentalOption.None:
				{
					return string.Empty;
				}
			}

			

			return Current.ToString();
		}
	}




	public static int Group
	{
		get {return GroupForExperiment(Current);}
	}




	/// <summary>
	/// Forces opt into the given group, replacing any saved choice; later GroupForExperiment calls
	/// return it.
	/// </summary>
	public static void ResolveExperiment(ExperimentalOption opt, int group)

	{

		var key = "Experiment." + opt.ToString();
		
		
		
		PlayerPrefs.SetInt(key, group);

		PlayerPrefs.Save();

	}




	static int GroupForExperiment(ExperimentalOption opt)

	{

		// None maps to group 0 without touching PlayerPrefs.
		if (opt == ExperimentalOption.None)

		{

			return 0;

		}



		var key = "Experiment." + opt.ToString();


		// retrieve cached resolution
		int group = PlayerPrefs.GetInt(key, -1);

		

		// resolve experiment if it does not have a cached group
		if (group == -1)

		{

			// -1 marks "not yet assigned". The int overload of Random.Range excludes its maximum,
			// so the result is 0 or 1, and it is saved so it stays fixed across sessions.
			int groupCount = 2;

			

			group = Random.Range(0, groupCount);

			

			PlayerPrefs.SetInt(key, group);

			PlayerPrefs.Save();

		}


		return group;
	}




	public static ExperimentalOption[] All
	{
		// Returns a new empty array on each call.
		get {return new ExperimentalOption[]{};}
	}

}
