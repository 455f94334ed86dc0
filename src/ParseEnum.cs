/*
 * Parses a case-sensitive name into enum T, returning default(T) when Enum.Parse throws an
 * ArgumentException, which also covers null names.
 */
using System;



public static class ParseEnum<T> where T : struct

{

	public static T From(string name)

	{

		try

		{

			return (T)Enum.Parse(typeof(T), name);

		}

		catch (ArgumentException)

		{

			return default(T);

		}

	}

}
