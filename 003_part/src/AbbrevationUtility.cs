using System.Globalization;

/// <summary>
/// Shortens large amounts with a suffix, e.g. 1500 gives "1.5K" and 3000000 gives "3M" (with a
/// decimal comma in Danish).
/// </summary>
public static class AbbrevationUtility
{
    private static readonly string[] suffixes = { "", "K", "M", "B", "T" };

    public static string AbbreviateNumber(float number)
    {
        int i = 0;
        // 999.95 and above would round to "1000", so it moves up to the next suffix instead.
        while (System.Math.Abs(number) >= 999.95f && i < suffixes.Length - 1)
        {
            number /= 1000f;
            i++;
        }

        CultureInfo culture = new CultureInfo(Communication.InfoControl.IsEnglish ? "en-US" : "da-DK");
        return number.ToString("0.#", culture) + suffixes[i];
    }
}
