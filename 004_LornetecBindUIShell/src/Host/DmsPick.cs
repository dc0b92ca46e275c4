using Lornetec.Settings;
using Lornetec.Bind.Engine.Settings;
using Lornetec.Bind.Types;
using log4net;

namespace Lornetec.Bind.UI.Shell.Host;

/// <summary>What the shell's document manager offers Bind over a document-management system.</summary>
public abstract record DmsPick;

public sealed record DmsDocumentPick(string Name, string DocumentId, long? Bytes) : DmsPick;

public sealed record DmsFolderPick(string WorkspaceId, string WorkspaceName, string Folder) : DmsPick;

/// <summary>
///     What an intake opens with: whether subfolders are included and which file kinds, read from settings.
///     File kinds Bind does not know are logged and skipped.
/// </summary>
public sealed record IntakeDefaults(bool IncludeSubfolders, IReadOnlyList<FileType> FileTypes)
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(IntakeDefaults));

    public static IntakeDefaults From(BooleanSetting includeSubfolders, StringSetting fileTypes)
    {
        // Split into known kinds and the names it could not match.
        var (kinds, unknown) = BindShellSettings.FileTypes(fileTypes.Value);
        foreach (var named in unknown)
        {
            // Each unknown name is logged with the setting key, so the bad entry can be traced.
            Log.Warn($"Intake file type '{named}' ({fileTypes.Key}) is not one Bind knows; skipped");
        }

        // Warns only when names were given and none matched; an empty setting logs nothing here.
        if (unknown.Count > 0 && kinds.Count == 0)
        {
            // A read-only setting is reported as policy, any other as a setting.
            Log.Warn($"{(fileTypes.IsReadOnly ? "Policy" : "Setting")} {fileTypes.Key} names no file kind Bind knows; invalid, so every kind is added");
        }

        return new(includeSubfolders.Value, kinds);
    }
}
