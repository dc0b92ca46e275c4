using System;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.HttpListener.CompareTool.Services.V2.OpenDocuments;

/// <summary>
/// What a live process enumeration found: the documents the hosts had open, and which
/// hosts were reached and answered.
/// </summary>
public sealed class NativeOpenDocumentsSnapshot
{
    /// <summary>A snapshot in which no host answered.</summary>
    public static readonly NativeOpenDocumentsSnapshot Unavailable = new(Array.Empty<NativeOpenDocument>(), Array.Empty<string>());

    /// <summary>
    /// Nothing is copied or validated; Available reads membership in hostsEnumerated, so a host
    /// missing from that list counts as unanswered even if its documents are present.
    /// </summary>
    public NativeOpenDocumentsSnapshot(
        IReadOnlyList<NativeOpenDocument> documents,
        IReadOnlyCollection<string> hostsEnumerated,
        DateTime? takenAtUtc = null)
    {
        // The list is kept by reference, so whoever passes it in decides whether it can still
        // change.
        Documents = documents;
        HostsEnumerated = hostsEnumerated;
        // Null means the time is unknown; the merger then stamps native entries with the current
        // time instead.
        TakenAtUtc = takenAtUtc;
    }

    /// <summary>Documents the enumerated hosts had open.</summary>
    public IReadOnlyList<NativeOpenDocument> Documents { get; }

    /// <summary>Hosts that were reached and answered. Case-insensitive membership.</summary>
    public IReadOnlyCollection<string> HostsEnumerated { get; }

    /// <summary>When the enumeration ran.</summary>
    public DateTime? TakenAtUtc { get; }

    /// <summary>True only when every host answered.</summary>
    public bool Available => Enumerated("Word")
                          && Enumerated("Excel")
                          && Enumerated("PowerPoint");

    /// <summary>Whether a host with this canonical name was reached in this enumeration.</summary>
    public bool Enumerated(string host)
        => HostsEnumerated.Contains(host, StringComparer.OrdinalIgnoreCase);
}
