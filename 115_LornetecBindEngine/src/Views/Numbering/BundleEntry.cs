/*
 * Bundle-tree leaf: an entry with an Id and state, plus optional init-only details such as
 * document, version, title and pages.
 */
using System.Collections.Generic;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Views.Numbering;

/// <summary>
/// Id goes to the BundleNode base, which also holds Party.
/// </summary>
internal sealed record BundleEntry(string Id, EntryState State) : BundleNode(Id)
{
    public string DocumentId { get; init; }

    public int? SourceVersion { get; init; }

    public string Title { get; init; }

    public IReadOnlyList<int> PageSelection { get; init; }

    public RemovalKind? RemovalKind { get; init; }

    public int? AddedForFinal { get; init; }

    public string Fills { get; init; }

    public EntryNote Note { get; init; }
}
