using System.Globalization;

public static class NumberUtils
{
    /// <summary>
    /// Localized numbers (white spaces between groups of three digits)
    /// </summary>
    public static string GetGroupSeparatedNumber(long number)
    {
        // The culture is fixed, so output ignores the device locale. Example: 1234567 gives "1 234
        // 567".
        return number.ToString("N0", CultureInfo.GetCultureInfo("ru-RU"));
    }
}
