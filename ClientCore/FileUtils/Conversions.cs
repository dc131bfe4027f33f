/*
 * Parses text from INI values into ints and booleans, returning the caller's default for anything
 * it does not recognise.
 */
namespace ClientCore.FileUtils
{
    /// <summary>
    /// 文本到数值、布尔值的转换，无法识别时返回给定的默认值
    /// </summary>
    public static class Conversions
    {
        public static int IntFromString(string str, int defaultValue)
        {
            // int.TryParse accepts surrounding spaces and a sign, so " -5 " gives -5, while null,
            // "" or "1.5" give defaultValue.
            return int.TryParse(str, out int value) ? value : defaultValue;
        }

        public static bool BooleanFromString(string str, bool defaultValue)
        {
            // Null stays null through ?., matches no case and yields defaultValue; " YES " trims
            // and lowercases to "yes" and gives true.
            switch (str?.Trim().ToLowerInvariant())
            {
                case "1":
                case "true":
                case "yes":
                    return true;
                case "0":
                case "false":
                case "no":
                    return false;
                default:
                    return defaultValue;
            }
        }
    }
}
