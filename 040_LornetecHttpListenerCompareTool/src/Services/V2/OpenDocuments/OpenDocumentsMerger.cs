using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lornetec.HttpListener.CompareTool.Models;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.HttpListener.CompareTool.Services.V2.OpenDocuments;

/// <summary>The merged list of open files, with whether the native snapshot was complete
/// and how many entries were skipped or withheld.</summary>
public sealed class MergedOpenFiles
{
    public MergedOpenFiles(
        IReadOnlyList<OpenFileInfo> files,
        bool nativeAvailable,
        int unsavedCount,
        int withheldCount)
    {
        Files = files;
        NativeAvailable = nativeAvailable;
        UnsavedCount = unsavedCount;
        WithheldCount = withheldCount;
    }

    public IReadOnlyList<OpenFileInfo> Files { get; }

    public bool NativeAvailable { get; }

    public int UnsavedCount { get; }

    public int WithheldCount { get; }
}

public static class OpenDocumentsMerger
{
    public const string AddInSource = "addin";
    public const string NativeSource = "native";

    /// <summary>
    /// Registry entries first, then native discoveries the add-ins never reported. A
    /// registry entry is crossed off against the native snapshot when the snapshot names
    /// its file, and withheld when the host for its file type answered without naming it.
    /// </summary>
    public static MergedOpenFiles Merge(IReadOnlyList<OpenFileInfo> registered, NativeOpenDocumentsSnapshot native)
    {
        // Keys are already lowercased, so ordinal comparison is enough.
        var nativeByKey = new Dictionary<string, NativeOpenDocument>(StringComparer.Ordinal);
        var unsavedNative = 0;

        foreach (var document in native.Documents)
        {
            // Only absolute paths and absolute file/http/https URLs are admitted; anything
            // else is counted and skipped before any key is built, since `Path.GetFullPath`
            // would resolve a relative path against the current directory.
            if (!Path.IsPathFullyQualified(document.FullName)
                && (!Uri.TryCreate(document.FullName, UriKind.Absolute, out var maybeDocumentUrl)
                    || !(maybeDocumentUrl.IsFile
                         || maybeDocumentUrl.Scheme == Uri.UriSchemeHttps
                         || maybeDocumentUrl.Scheme == Uri.UriSchemeHttp)))
            {
                unsavedNative++;
                continue;
            }

            var key = OpenDocumentKey.For(document.FullName);
            // This only happens on whitespace names; they are skipped without being counted as
            // unsaved.
            if (key.Length == 0) continue;
            // When two native documents share a key, only the first is kept.
            nativeByKey.TryAdd(key, document);
        }

        // 2. Registry entries, crossed off against native where possible.
        var result = new List<OpenFileInfo>();
        var emitted = new HashSet<string>(StringComparer.Ordinal);
        var withheld = 0;

        foreach (var registration in registered)
        {
            // An unsaved registration is skipped before keying, so it is neither emitted nor
            // withheld nor counted.
            if (registration.FilePath.StartsWith(
                    "untitled://",
                    StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            var key = OpenDocumentKey.For(registration.FilePath);

            // The second occurrence of a key is dropped rather than rendered.
            if (key.Length > 0 && !emitted.Add(key)) continue;

            // An empty key never matches, because empty native keys were never added.
            if (nativeByKey.TryGetValue(key, out var live))
            {
                result.Add(CrossedOff(registration, live));
            }
            else if (RegistrationOutlivedItsDocument(key, native))
            {
                // The host answered but no longer has this document open.
                withheld++;
            }
            else
            {
                result.Add(FromRegistry(registration));
            }
        }

        // 3. Native documents the add-ins never reported.
        foreach (var (key, document) in nativeByKey.Where(entry => !emitted.Contains(entry.Key)))
        {
            emitted.Add(key);
            result.Add(FromNative(key, document, native.TakenAtUtc));
        }

        // UnsavedCount counts only native entries; skipped registrations are not included.
        return new MergedOpenFiles(result, native.Available, unsavedNative, withheld);
    }

    private static OpenFileInfo FromRegistry(OpenFileInfo registration)
    {
        var file = Copy(registration);
        file.Sources.Add(AddInSource);
        return file;
    }

    private static OpenFileInfo CrossedOff(OpenFileInfo registration, NativeOpenDocument live)
    {
        var file = Copy(registration);
        file.Sources.Add(AddInSource);
        file.Sources.Add(NativeSource);

        // Active comes from native: by the time the add-in reports, the user may already
        // have clicked away.
        file.Active = live.Active;

        // Enrich, never clobber.
        if (string.IsNullOrEmpty(file.FileName))
        {
            file.FileName = live.Name;
        }

        return file;
    }

    /// <summary>
    /// Sources is not copied, so each result starts with a fresh collection that gets only this
    /// merge's tags.
    /// </summary>
    private static OpenFileInfo Copy(OpenFileInfo registration)
        => new()
        {
            FilePath = registration.FilePath,
            FileName = registration.FileName,
            Source = registration.Source,
            InstanceId = registration.InstanceId,
            LastSeen = registration.LastSeen,
            Username = registration.Username,
            DocumentId = registration.DocumentId,
            Version = registration.Version,
            Comments = registration.Comments,
            DisplayName = registration.DisplayName
        };

    /// <summary>
    /// InstanceId is built from the key, so it stays stable across snapshots for the same document.
    /// </summary>
    private static OpenFileInfo FromNative(string key, NativeOpenDocument document, DateTime? takenAtUtc)
        => new()
        {
            FilePath = document.FullName,
            FileName = document.Name,
            Source = "office-app",
            InstanceId = "native:" + key,
            // The enumeration time stamps LastSeen.
            LastSeen = takenAtUtc ?? DateTime.UtcNow,
            Active = document.Active,
            Sources = { NativeSource }
        };

    /// <summary>True when the host responsible for this file type answered the enumeration
    /// without naming the file.</summary>
    private static bool RegistrationOutlivedItsDocument(string key, NativeOpenDocumentsSnapshot native)
    {
        if (key.Length == 0) return false;
        // The host is chosen by extension on the lowercased key; an unknown extension returns null
        // and the entry is never withheld.
        var host = HostForPath(key);
        return host != null && native.Enumerated(host);
    }

    /// <summary>The host for a path by its file type, or null when none applies.</summary>
    private static string HostForPath(string path)
    {
        if (FileTypeExtensions.IsWordDocument(path)) return "Word";
        if (FileTypeExtensions.IsExcelWorkbook(path)) return "Excel";
        if (FileTypeExtensions.IsPowerPointPresentation(path)) return "PowerPoint";
        return null;
    }
}
