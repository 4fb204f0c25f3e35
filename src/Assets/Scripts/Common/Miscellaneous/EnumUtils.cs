/*
 * Parses enum values from names or raw values and returns the caller's default instead of
 * throwing, logging a warning when warn is true.
 */
using System;
using UnityEngine;

public static class EnumUtils
{
	/// <summary>
	/// Enum.Parse also accepts numeric strings, so a number that isn't defined in T still parses.
	/// </summary>
	public static T TryParse<T>(string token, T defaultValue, bool warn = true, bool ignoreCase = false) where T : struct, IConvertible
	{
		if (!typeof(T).IsEnum)
		{
			throw new System.ArgumentException("T must be an enumerated type");
		}

		T result = defaultValue;
		try
		{
			result = (T)Enum.Parse(typeof(T), token, ignoreCase);
		}
		catch (Exception e)
		{
			if (warn)
			{
				Debug.LogWarning("Failed to parse: " + token + " Exception message: " + e.Message);
			}
		}
		return result;
	}

	public static T TryParse<T>(object token, T defaultValue, bool warn = true) where T : struct, IConvertible
	{
		if (!typeof(T).IsEnum)
		{
			throw new System.ArgumentException("T must be an enumerated type");
		}

		T result = defaultValue;
		try
		{
			// Values not defined in T return the default here. Inputs that make IsDefined or
			// ToObject throw, such as null or a value of an unrelated type, reach the catch and
			// also yield the default.
			if (!Enum.IsDefined(typeof(T), token))
			{
				if (warn)
				{
					Debug.LogWarning("Enum value is not defined: " + token);
				}

				return result;
			}

			result = (T)Enum.ToObject(typeof(T), token);
		}
		catch (Exception e)
		{
			if (warn)
			{
				Debug.LogWarning("Failed to parse: " + token + " Exception message: " + e.Message);
			}
		}

		return result;
	}
}
