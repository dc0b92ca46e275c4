/*
 * Turns an identifier of the form "imanage:name:library!document.version", optionally followed by
 * "@" and a local path, into an ImanageFileDescriptor. CanHandle checks only the prefix, ignoring
 * case; Resolve re-checks the source and then validates the structure step by step, logging a
 * warning and returning null at the first malformed part.
 */
using System;
using Lornetec.Dms.InputFile;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Utilities.NetStandard.Text;
using log4net;

namespace Lornetec.Dms.Imanage.Adapters;

/// <summary>
/// Resolves iManage resource identifiers.
/// </summary>
public class ImanageInputResourceIdentifierResolver : IInputResourceIdentifierResolver
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(ImanageInputResourceIdentifierResolver));

    /// <summary>The resource identifier for files in imanage.</summary>
    public FileSource Source => FileSource.Imanage;

    /// <summary>Determines whether this resolver can handle the specified resource identifier.</summary>
    /// <param name="resourceIdentifier">The resource identifier.</param>
    /// <returns><c>true</c> if this instance can handle the specified resource identifier; otherwise, <c>false</c>.</returns>
    public bool CanHandle(string resourceIdentifier)
        => resourceIdentifier.StartsWith("imanage:", StringComparison.InvariantCultureIgnoreCase);

    /// <summary>Resolves a resource identifier into a loadable file.</summary>
    public IInputFile Resolve(string resourceIdentifier)
    {
        var resources = resourceIdentifier.Split(':');

        var id = resources[0];
        if (!id.EqualIgnoringCase(FileSource.Imanage.ToString()))
        {
            return null;
        }

        // For example, "imanage:Report:LIB!1570.2" splits into "imanage", "Report" and
        // "LIB!1570.2".
        if (resources.Length != 3)
        {
            Log.Warn("Invalid Imanage ResourceIdentifier: " + LinkRedaction.ForLog(resourceIdentifier));
            return null;
        }

        var name = resources[1].ToWindowsFriendlyFileName();

        var library = resources[2];
        string preservedLocalPath = null;

        // library names can not contain '@'
        var lastAt = library.LastIndexOf('@');
        if (lastAt >= 0)
        {
            // A trailing "@" with nothing after it leaves the path null but is still cut from the
            // library.
            if (lastAt + 1 < library.Length)
                preservedLocalPath = library.Substring(lastAt + 1).Trim();
            library = library.Substring(0, lastAt);
        }

        // A whitespace-only suffix, as in "LIB!1570@ ", counts as no local path.
        if (string.IsNullOrWhiteSpace(preservedLocalPath))
            preservedLocalPath = null;

        // Exactly one '!' must separate the library name from the document part.
        var libraryParts = library.Split('!');
        if (libraryParts.Length != 2)
        {
            Log.Warn($"Invalid Imanage ResourceIdentifier: {LinkRedaction.ForLog(resourceIdentifier)}");
            return null;
        }

        var libraryName = libraryParts[0];
        var documentIdentifierParts = libraryParts[1].Split('.');

        var documentId = 0L;
        if (!long.TryParse(documentIdentifierParts[0], out documentId))
        {
            Log.Warn("Invalid Imanage ResourceIdentifier: " + LinkRedaction.ForLog(resourceIdentifier));
            return null;
        }

        long? versionId = null;
        // The version is kept only when there are exactly two dot parts and the second parses.
        // Otherwise it stays null without a warning, so "1570.x" and "1570.2.3" both resolve to
        // document 1570 with no version.
        if (documentIdentifierParts.Length == 2)
        {
            if (long.TryParse(documentIdentifierParts[1], out var parsedVersionId))
            {
                versionId = parsedVersionId;
            }
        }

        // Continuing the example, this gives name "Report", library "LIB", document 1570 and
        // version 2.
        return new ImanageFileDescriptor(name, libraryName, documentId, versionId, null, preservedLocalPath, null, null, null);
    }
}
