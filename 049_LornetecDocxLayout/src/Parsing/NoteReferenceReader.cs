/*
 * Turns footnote and endnote reference elements, and the reference marks inside a note body, into
 * NoteReferenceModel inlines that carry the run properties given at construction. One instance
 * keeps a single ordinal shared by all four read methods. Every call advances it, whether or not a
 * model is returned, so each source path records the call's position among all references read
 * through this instance.
 */
using DocumentFormat.OpenXml.Wordprocessing;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Parsing;

internal sealed class NoteReferenceReader(
    FieldReader fieldReader,
    Model.RunProperties properties,
    string sourcePath,
    int? currentNoteId,
    List<Diagnostic> diagnostics)
{
    private int _referenceOrdinal;

    internal NoteReferenceModel? ReadFootnoteReference(FootnoteReference footnoteReference)
    {
        NoteReferenceModel? reference = null;
        // The path is built before validation so that a rejected id's diagnostic still points at
        // this reference; after two earlier calls, the suffix is footnoteReference[2].
        var referencePath = $"{sourcePath}/footnoteReference[{this._referenceOrdinal}]";
        // Because of the && short-circuit, the id is parsed, and a bad id reported, only when the
        // field reader allows result content; otherwise the method returns null without a
        // diagnostic.
        if (fieldReader.ShouldEmitResultContent()
            && TryReadId(footnoteReference.Id?.InnerText, referencePath, "footnote") is { } id)
        {
            // When OnOff yields no value, CustomMark falls back to false.
            reference = new NoteReferenceModel(id, false, properties)
            {
                SourcePath = referencePath,
                CustomMark = OoxmlToken.OnOff(footnoteReference.CustomMarkFollows) ?? false,
            };
        }

        this._referenceOrdinal++;
        return reference;
    }

    private int? TryReadId(string? rawId, string referencePath, string noteKind)
    {
        // On failure, this adds one Warning whose code includes the note kind. Its message tells a
        // missing id apart from text that did not parse.
        if (OoxmlToken.LenientInt(rawId) is { } id)
        {
            return id;
        }

        diagnostics.Add(new Diagnostic(
            $"{noteKind}-reference-id-invalid",
            DiagnosticSeverity.Warning,
            rawId is null
                ? $"A w:{noteKind}Reference carried no w:id; the reference names no note and was dropped."
                : $"A w:{noteKind}Reference carried an unparseable w:id ('{rawId}'); the reference names no note and was dropped.",
            referencePath));
        return null;
    }

    internal NoteReferenceModel? ReadFootnoteReferenceMark()
    {
        // The mark IS the note's own number; its position within the note body does not matter.
        NoteReferenceModel? reference = null;
        // Outside a note body, currentNoteId is null, so the mark yields nothing and no diagnostic
        // is added; the ordinal still advances.
        if (currentNoteId is { } noteId && fieldReader.ShouldEmitResultContent())
        {
            reference = new NoteReferenceModel(noteId, false, properties)
            {
                SourcePath = $"{sourcePath}/footnoteRef[{this._referenceOrdinal}]",
            };
        }

        this._referenceOrdinal++;
        return reference;
    }

    internal NoteReferenceModel? ReadEndnoteReference(EndnoteReference endnoteReference)
    {
        NoteReferenceModel? reference = null;
        var referencePath = $"{sourcePath}/endnoteReference[{this._referenceOrdinal}]";
        if (fieldReader.ShouldEmitResultContent()
            && TryReadId(endnoteReference.Id?.InnerText, referencePath, "endnote") is { } id)
        {
            reference = new NoteReferenceModel(id, true, properties)
            {
                SourcePath = referencePath,
                CustomMark = OoxmlToken.OnOff(endnoteReference.CustomMarkFollows) ?? false,
            };
        }

        this._referenceOrdinal++;
        return reference;
    }

    internal NoteReferenceModel? ReadEndnoteReferenceMark()
    {
        NoteReferenceModel? reference = null;
        if (currentNoteId is { } noteId && fieldReader.ShouldEmitResultContent())
        {
            reference = new NoteReferenceModel(noteId, true, properties)
            {
                SourcePath = $"{sourcePath}/endnoteRef[{this._referenceOrdinal}]",
            };
        }

        this._referenceOrdinal++;
        return reference;
    }
}
