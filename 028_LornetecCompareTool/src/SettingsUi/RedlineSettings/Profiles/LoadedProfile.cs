namespace Lornetec.CompareTool.SettingsUi.RedlineSettings.Profiles
{
    /// <summary>
    /// Content and name of a profile that has been loaded in from an external source.
    /// </summary>
    /// <param name="Content">The file content of the loaded profile.</param>
    /// <param name="FileName">The name of the profile that was loaded.</param>
    public sealed record LoadedProfile(string Content, string FileName);
}
