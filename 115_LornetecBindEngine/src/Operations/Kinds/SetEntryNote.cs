using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations.Kinds;

/// A user note on an entry. Set when non-blank after trimming, cleared otherwise.
internal sealed class SetEntryNote : OperationKind<OperationPayloadsSetEntryNote> {
    public override string EntryId(OperationPayloadsSetEntryNote payload) => payload.EntryId;

    public override string? BatchTarget(OperationEngine engine, Op op,
        OperationPayloadsSetEntryNote payload) => payload.EntryId;

    public override void Project(Projection p, OperationPayloadsSetEntryNote payload) {
        // Cleaned before the blank check, so text of only tabs, newlines or control characters
        // counts as empty; for example "\t\n" becomes "".
        string text = NoteText(payload.Text);
        JsonObject? entry = p.Bundle is { } b ? Tree.FindEntry(b["root"]!.AsObject(), payload.EntryId) : null;
        // Blank text after cleaning passes null instead of an empty note object.
        if (entry is not null)
            MatterJson.Put(entry, "note", text.Length == 0
                ? null
                : new JsonObject { ["text"] = text, ["printOnIndex"] = payload.PrintOnIndex });
    }

    /// A note is one line of text, so runs of whitespace, control characters
    /// and byte order marks all become a single space.
    internal static string NoteText(string? text) => Regex
        .Replace(text ?? "", @"[\s\p{Cc}\uFEFF]+", " ")
        .Trim();
}
