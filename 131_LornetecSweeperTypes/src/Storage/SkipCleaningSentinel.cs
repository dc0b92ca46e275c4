namespace Lornetec.Sweeper.Types.Storage;

/// <summary>
/// Static constants identifying the always-available, from-code-only Skip Cleaning profile.
/// This profile is never loaded from profiles.json and is always listed by every admin/user
/// enumeration path (which all consume <c>ProfileStore.Profiles</c>).
///
/// String-literal duplicates of these constants exist in
/// <c>Sweeper.App/SettingsWindow.xaml.cs</c> and <c>Sweeper.App/ThisAddIn.cs</c>
/// for the conditionally-compiled Word and Outlook assemblies whose project
/// references do not pull in Types.csproj. Keep those duplicates in sync.
/// </summary>
public static class SkipCleaningSentinel
{
    /// <summary>Stable identifier written to <c>activeProfileId</c>, <c>defaultProfileId</c>, and per-document override sentinel cells.</summary>
    public const string ProfileId = "built-in-skip";

    /// <summary>English display name. Composed with translated catch-ups in <c>UIStrings.skipCleaningProfileDisplayName()</c>.</summary>
    public const string DisplayName = "Skip Cleaning";
}
