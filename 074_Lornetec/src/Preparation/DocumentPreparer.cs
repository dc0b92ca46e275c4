/*
 * Prepares a model for redlining by cleaning numbering text and then applying paragraph borders.
 */
using Lornetec.Docx.Model;
using NumberingTextCleaning;
using ParagraphBorderStyling;

namespace Preparation;

internal static class DocumentPreparer
{
    public static void Prepare(DocxModel model)
    {
        NumberingTextCleaner.CleanDocument(model);
        ParagraphBorderApplier.ApplyParagraphBorders(model);
    }
}
