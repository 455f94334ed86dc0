using UnityEngine;
using System.Collections.Generic;

public static class CheatManager 
{
	static CheatManager() 
	{
		cheats = new Dictionary<Cheat, bool>();
	}
	
	public static bool isActive(Cheat cheat)
	{
		// Cheats never toggled count as inactive without a missing-key lookup.
		return cheats.ContainsKey(cheat) && cheats[cheat];
	}
	
	public static bool Toggle(Cheat cheat) 
	{
		// UNKNOWN is never stored; toggling it always returns false.
		if(cheat != Cheat.UNKNOWN) {
			// The first toggle adds the cheat as active.
			return cheats[cheat] = !isActive(cheat);
		} else {
			return false;
		}
	}
	
	public static bool Toggle(string cheatcode) 
	{
		return Toggle(ToCheat(cheatcode));
	}
	
	public static void Clear() 
	{
		// Clearing turns every cheat off.
		cheats = new Dictionary<Cheat, bool>();
	}
	
	public static Cheat ToCheat(string cheatcode) 
	{
		return ParseEnum<Cheat>.From(cheatcode);
	}
	
	private static Dictionary<Cheat, bool>	cheats;
}
