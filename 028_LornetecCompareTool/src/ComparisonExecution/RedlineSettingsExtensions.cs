using Lornetec.Docx.Common.Settings;

namespace Lornetec.CompareTool.ComparisonExecution;

internal static class RedlineSettingsExtensions
{
    /// <summary>
    /// Returns a copy of the settings with revision lines turned off.
    /// </summary>
    public static RedlineSettings WithoutRevisionLines(this RedlineSettings redlineSettings)
    {
        // The `with` expressions build new records. The caller's settings and their RevisedLine
        // are left as they were, so shared settings can be passed in.
        return redlineSettings with
        {
            RevisedLine = redlineSettings.RevisedLine with
            {
                Mark = WordMarkupRevisedLineMark.None
            }
        };
    }
}
