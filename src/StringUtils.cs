using System.Globalization;

public static class StringUtils
{
    /// <summary>
    /// Thousands separated by commas: 1234567 gives "1,234,567", -1500 gives "-1,500".
    /// </summary>
    public static string AddCommasToNumber(int number)
    {
        return number.ToString("#,0", CultureInfo.InvariantCulture);
    }
}
