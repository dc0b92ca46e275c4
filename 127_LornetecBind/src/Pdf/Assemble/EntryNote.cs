namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>A host-supplied external note attached to a comparison entry.</summary>
/// <param name="PrintOnIndex">Whether the note also prints on the index under the entry's line.</param>
public sealed record EntryNote(string Text, bool PrintOnIndex);
