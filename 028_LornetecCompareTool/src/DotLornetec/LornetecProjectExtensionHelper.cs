namespace Lornetec.CompareTool.DotLornetec;


using Lornetec.Utilities.NetStandard.Extensions;

public static class LornetecProjectExtensionHelper
{
    public const string IndexFileName = "index.json";
    public const string ScrollmapFileName = "scrollmap.json";
    public const string LornetecExtensionName = ".lornetec";

    /// <summary>
    /// The match ignores case, so "A.LORNETEC" counts as a project file.
    /// </summary>
    public static bool IsLornetecProjectFile(this string name) => name.EndsWithIgnoringCase(LornetecExtensionName);
}
