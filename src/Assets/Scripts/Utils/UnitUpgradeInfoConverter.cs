/*
 * Splits total attack, health and luck points into per-level upgrades for a unit of level 0 to 19,
 * with one row per stat (attack, health, luck) and one column per level. Each stat must lie
 * between level and 3 × level; level 0 needs all stats zero and returns an empty 3×0 array.
 */
using System;

public static class UnitUpgradeInfoConverter
{
	public static int[,] Convert(int attack, int health, int luck, int level)
	{
		const string illegalValue = "Value is too large or too small.";
		ThrowIfNotBetween(level, min: 0, max: 19, message: illegalValue, paramName: nameof(level));
		if (level == 0)
		{
			if (attack == 0 && health == 0 && luck == 0)
			{
				return new int[3, 0];
			}
			else
			{
				throw new ArgumentException("Level is 0, but any stat isn't 0");
			}
		}

		int minAllowedStat = level;
		int maxAllowedStat = level * 3;

		ThrowIfNotBetween(attack, min: minAllowedStat, max: maxAllowedStat, message: illegalValue, paramName: nameof(attack));
		ThrowIfNotBetween(health, min: minAllowedStat, max: maxAllowedStat, message: illegalValue, paramName: nameof(health));
		ThrowIfNotBetween(luck, min: minAllowedStat, max: maxAllowedStat, message: illegalValue, paramName: nameof(luck));

		var levels = new int[3, level];

		FillArray(levels, attack, 0, level);
		FillArray(levels, health, 1, level);
		FillArray(levels, luck, 2, level);

		return levels;
	}

	/// <summary>
	/// Fills the row from the last column back, each time taking the largest amount, starting at 3
	/// and never rising, that still leaves at least one point per remaining level. On the last
	/// level nextLevel is 0, so the ratio is infinite or NaN and passes only once stat -
	/// positive_stat is not negative. Example: level 2, stat 4 takes 3 for column 1, then 1 for
	/// column 0, giving [1, 3].
	/// </summary>
	static void FillArray(int[,] newItemLevels, int stat, int statNumber, int level)
	{
		int newStat = level;
		int nextNewStat = 0;
		int nextLevel = 0;

		int positive_stat = 3;
		int actualUpgradeSize = 0;


		while (stat > 0 && newStat > 0)
		{
			nextLevel = newStat - 1;
			nextNewStat = stat - positive_stat;
			if (nextNewStat / (float)(nextLevel) < 1.0f)
			{

				positive_stat -= 1;
				continue;
			}

			actualUpgradeSize += 1;
			newItemLevels[statNumber, level - actualUpgradeSize] = positive_stat;

			stat = nextNewStat;
			newStat = nextLevel;
		}
	}

	static void ThrowIfNotBetween(int value, int min, int max, string message, string paramName)
	{
		if (value.CompareTo(min) < 0 || value.CompareTo(max) > 0)
		{
			throw new ArgumentException(message: $"{message} Here: {value}. Min: {min}. Max: {max}", paramName: paramName);
		}
	}
}
