/*
 * Throws InvalidOperationException when a value falls outside an inclusive min–max range; values
 * equal to either bound pass.
 */
using System;

public static class ThrowUtils
{
    public static void ThrowIfNotBetween<T>(T min, T max, T value, string message) where T : IComparable, IFormattable, IConvertible
    {
        if (value.CompareTo(min) < 0 || value.CompareTo(max) > 0)
        {
            throw new InvalidOperationException(message);
        }
    }
}
