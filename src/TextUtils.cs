using System;

using System.Collections.Generic;




public static class TextUtils

{
	
	/// <summary>
	/// Splits on spaces and returns the first token that parses as an int once commas, periods and
	/// thin spaces are removed; "Get 1,000 coins" gives 1000.
	/// </summary>
	public static int FirstNumberInString(string desc)
	{
		var parts = desc.Split(new char[]{' '});
		
		int number = 0;
		
		foreach(string str in parts){
			// Periods are dropped as well, so "2.5" reads as 25.
			string myStr = str.Replace(",",string.Empty).Replace(".", string.Empty).Replace("\u2009",string.Empty);
			if(myStr == string.Empty) continue;
			if(int.TryParse(myStr, out number))
				return number;
		}
		
		// A failed TryParse leaves number at 0, so text with no number returns 0.
		return number;
	}

	
	/// <summary>
	/// Extension method: a linear search using string equality over any sequence of strings.
	/// </summary>
	public static bool Contains(this IEnumerable<string> list, string item)

	{

		foreach (var str in list)

		{

			if (str == item)

			{

				return true;

			}

		}



		return false;
	}

}
