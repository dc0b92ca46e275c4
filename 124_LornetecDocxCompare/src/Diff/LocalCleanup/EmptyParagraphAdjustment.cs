using System.Text;
using Lornetec.Collections;
using Lornetec.Docx.Compare.Codecs;
using Lornetec.Docx.Compare.State;
using Lornetec.Utilities.NetStandard.Diagnostics;
using static System.Char;

namespace Lornetec.Docx.Compare.Diff.LocalCleanup;

/// <summary>
/// Distinguish empty paragraph additions from other adjacent newlines.
///
/// Generally speaking, empty paragraph additions should be neatly clustered because empty
/// paragraphs are often flush against textful paragraphs. To take advantage of this, we
/// recognize a run of empty paragraph additions specially in our encoding, adding a single
/// new special character to represent this case in the code sent to the diff, and differentiating
/// it from a run of one or more consecutive newlines.
/// </summary>
internal class EmptyParagraphAdjustment
{
    /// <summary>
    /// One character per comparison state, shared by every instance built from the same state so
    /// encoded text and decoded edits agree.
    /// </summary>
    private readonly char emptyParaChar;

    /// <summary>
    /// Constructs an instance of EmptyParagraphAdjustment
    /// </summary>
    /// <param name="state">ComparisonState containing information about the comparison</param>
    public EmptyParagraphAdjustment(ComparisonState state)
    {
        emptyParaChar = state.SpecialCharacterManager.GetSpecialCharactersForType<EmptyParagraphAdjustment>()
            .FirstOrDefault();
        // A default char means no character was reserved for this type yet, so one is taken now;
        // later instances reuse it.
        if (emptyParaChar == default)
        {
            emptyParaChar = state.SpecialCharacterManager.GetNextSpecialCharacter<EmptyParagraphAdjustment>();
        }

        // Encoding assumes paragraphs end in '\n'; if the paragraph codec used another delimiter,
        // no newline would ever be rewritten.
        Assert.That(
            state.SpecialCharacterManager.GetSpecialCharactersForType<ParagraphCodec>().Contains('\n'),
            "ParagraphCodec doesn't use \\n to delimit paragraphs");
    }

    /// <summary>
    /// Replace each newline that closes an empty paragraph (one holding only whitespace since the
    /// previous newline) with the empty paragraph character.
    /// </summary>
    /// <param name="text">Paragraph-encoded text, with paragraphs delimited by newlines.</param>
    public string EncodeRunsOfEmptyParagraphs(string text)
    {
        StringBuilder encoded = new();
        char emptyParaChar = this.emptyParaChar;
        // Starts false, so a newline at the very start of the text stays '\n' even though nothing
        // precedes it.
        bool seenEmptyParagraphImmediatelyBefore = false;

        foreach (char c in text)
        {
            if (c == '\n')
            {
                // Only the second and later newlines in a whitespace-only run are replaced: "a\n\n
                // \nb" becomes "a\n" then two special characters then "b", keeping the first
                // newline as an ordinary paragraph break.
                if (seenEmptyParagraphImmediatelyBefore)
                {
                    encoded.Append(emptyParaChar);
                }
                else
                {
                    seenEmptyParagraphImmediatelyBefore = true;
                    encoded.Append(c);
                }
            }
            else
            {
                encoded.Append(c);
                // Whitespace between newlines keeps the run going, so a paragraph holding only
                // spaces still counts as empty.
                if (!IsWhiteSpace(c))
                {
                    seenEmptyParagraphImmediatelyBefore = false;
                }
            }
        }

        return encoded.ToString();
    }

    /// <summary>
    /// Restore runs of empty paragraphs from an EditScript that has been encoded with
    /// <see cref="EncodeRunsOfEmptyParagraphs"/>
    /// </summary>
    public void DecodeRunsOfEmptyParagraphs(EditScript edits)
    {
        foreach (Operation operation in edits.Values)
        {
            switch (operation)
            {
                case Equal equal:
                    DecodeRunsOfEmptyParagraphsInText(equal.Eq);
                    break;
                case DelIns delIns:
                    DecodeRunsOfEmptyParagraphsInText(delIns.Del);
                    DecodeRunsOfEmptyParagraphsInText(delIns.Ins);
                    break;
            }
        }
    }

    /// <summary>
    /// Del or Ins may be null when one side of the edit is empty; that side is skipped.
    /// </summary>
    private void DecodeRunsOfEmptyParagraphsInText(StringBuilder? text)
    {
        if (text is null)
        {
            return;
        }

        // Replacement happens in place, so the edit script's builders are changed directly and
        // nothing is returned.
        for (int ix = 0; ix < text.Length; ix++)
        {
            if (text[ix] == emptyParaChar)
            {
                text[ix] = '\n';
            }
        }
    }
}
