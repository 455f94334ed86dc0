/*
 * Describes one node on the level map, built from string tokens: id, x, y, then optional star and
 * gem requirements. The category comes from the id: a "BS" prefix means Boss and an "IR" prefix
 * means Infinite, and the prefix is removed from the id. Any positive star requirement turns the
 * entry into Gated. ToString writes the five fields back joined by commas.
 */
using UnityEngine;



public class LevelMapEntry

{

	public enum LevelCategory{

		Normal = 0,
		Gated  = 1,
		Infinite = 2,
		Boss = 3
	}	

	public string LevelId;

	public int NeedStars;

	public int NeedGems;

	/// <summary>
	/// Set only by the token constructor; the other constructor leaves it at Normal, the enum's
	/// zero value.
	/// </summary>
	private LevelCategory m_category;

	public Vector2 Position;

	

	public LevelMapEntry(string[] tokens)

	{

		LevelId = tokens[0];

		// Invariant culture, so "1.5" reads the same whatever the device locale.
		float x = (float)double.Parse(tokens[1], System.Globalization.CultureInfo.InvariantCulture);

		float y = (float)double.Parse(tokens[2], System.Globalization.CultureInfo.InvariantCulture);


		Position = new Vector2(x,y);
		

		// Missing requirement tokens leave NeedStars and NeedGems at 0.
		if (tokens.Length >= 4)

		{

			NeedStars = int.Parse(tokens[3]);

		}



		if (tokens.Length >= 5)

		{

			NeedGems = int.Parse(tokens[4]);

		}
		

		// Replace removes every occurrence of the code, not just the prefix; "BS12" becomes "12".
		if(																		LevelId.StartsWith("BS")	) {
			m_category = LevelCategory.Boss;															
			LevelId = LevelId.Replace("BS", string.Empty);
			
		}
		
		if(																		LevelId.StartsWith("IR")		) {
			m_category = LevelCategory.Infinite;															
			LevelId = LevelId.Replace("IR", string.Empty);
			
		}
		
		
		// A star requirement overrides Boss or Infinite.
		if(																		NeedStars > 0						) {
			m_category = LevelCategory.Gated;
			
		}
	}

	public LevelMapEntry(string id, Vector2 pos, int stars = 0, int gems = 0)
	{

		LevelId = id;

		Position = pos;

		NeedStars = stars;

		NeedGems = gems;

	}
	
	public LevelCategory Category{
		get {return m_category;}
		
	}

	public override string ToString()

	{

		// The id is written without its category prefix.
		return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4}", LevelId, Position.x, Position.y, NeedStars, NeedGems);

	}

}
