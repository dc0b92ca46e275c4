global using static Lornetec.Dms.NetDocuments.NdItems.NetDocsImportOutcomes;

using NetDocuments.Client.COM;

namespace Lornetec.Dms.NetDocuments.NdItems;

/// <summary>One local document handed to NetDocuments for import (or new-version).</summary>
/// <param name="LocalDocumentPath">Absolute path of the local copy to upload.</param>
/// <param name="DocumentName">Name of the document.</param>
public sealed record NetDocsImportItem(string LocalDocumentPath, string DocumentName);

/// <summary>The settled result of one import attempt, matched back to its
/// <see cref="NetDocsImportItem"/> by <see cref="LocalDocumentPath"/> — the key NetDocuments
/// hands back on the extensibility callback.</summary>
/// <param name="LocalDocumentPath">The requested path this outcome reports on.</param>
/// <param name="Success"><c>true</c> if NetDocuments imported it; <c>false</c> otherwise
/// (explicit failure, or no result was reported within the grace window).</param>
/// <param name="Error">Why it failed, when <paramref name="Success"/> is <c>false</c> — the
/// NetDocuments result name for an explicit failure, or a no-result reason; <c>null</c> on
/// success.</param>
public sealed record NetDocsImportOutcome(string LocalDocumentPath, bool Success, string? Error);
