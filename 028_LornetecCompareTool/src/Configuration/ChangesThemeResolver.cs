/*
 * Normalises a changes theme name, passed in or read from settings, to "Blue" or "Green"; anything
 * else, including null or "green", becomes "Blue".
 */
namespace Lornetec.CompareTool.Configuration
{
    public static class ChangesThemeResolver
    {
        public const string Default = "Blue";

        public static string Resolve(string theme)
        {
            if (theme != Default && theme != "Green")
            {
                return Default;
            }

            return theme;
        }

        public static string FromSettings() => Resolve(Settings.ChangesTheme.Value);
    }
}
