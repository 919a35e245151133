using System.Text.RegularExpressions;

public static class StringComponents
{
    /// <summary>
    /// Puts a space before each capital that follows another character: "MegaTruck(Clone)" gives
    /// "Mega Truck( Clone)".
    /// </summary>
    public static string ConvertSeparateWords(string s)
    {
        return Regex.Replace(s, "(?<=.)([A-Z])", " $1");
    }
}
