/*
 * Declares dialogs for managing redline profiles: creating one from a name, confirming deletion
 * and renaming with an optional heading, plus an admin-added profile warning.
 */
using Lornetec.CompareTool.Profiles;

namespace Lornetec.CompareTool.SettingsUi.RedlineSettings.Profiles;

public interface IProfilesDialogService
{
    string ProfileAddedByAdminWarning { get; }
    RedlineProfileSettings CreateNewProfileDialog(string selectedName);
    bool DeleteProfileDialog(RedlineProfileSettings selectedRedlineProfileSettings);
    string RenameProfileDialog(RedlineProfileSettings selectedRedlineProfileSettings, string? headingText = null);
}
