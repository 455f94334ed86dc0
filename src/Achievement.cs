namespace Abyss
{
	/// <summary>
	/// The game's achievements. Names match the save's "ach" keys and "Winx_" + fairy name.
	/// Value 0 means no achievement: unknown names parse to it. It is spelt both None and none.
	/// Winx_Bloom .. Winx_Flora span the five fairy achievements (ShopPanel loops over them).
	/// </summary>
	public enum Achievement
	{
		None = 0,
		none = None,
		Winx_Bloom,
		Winx_Stella,
		Winx_Musa,
		Winx_Tecna,
		Winx_Flora,
		Buy_Gems,
		Spend_1,
		Spend_2,
		Spend_3,
		Tut_1,
		Unlock_Lite,
		Joke_Revive1,
		Joke_Revive3,
		Joke_Revive50,
		Spells_1,
		Bollabie_1,
		Joke_Fish,
		Joke_Jelly,
		Joke_Mutant,
		Boss_1,
		Boss_10
	}
}
