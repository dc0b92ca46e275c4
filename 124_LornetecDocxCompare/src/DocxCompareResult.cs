/*
 * Immutable outcome of a comparison: the path of the written revision DOCX and an optional
 * validation result, created only through From.
 */
using Lornetec.Docx.Compare.Validation;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Docx.Compare;

public class DocxCompareResult
{
    private DocxCompareResult(FilePath revisionDocxFilePath, ValidationResult? validationResult)
    {
        RevisionDocxFilePath = revisionDocxFilePath;
        RevisionDocxValidationResult = validationResult;
    }

    public FilePath RevisionDocxFilePath { get; }
    /// <summary>
    /// Null when validation was not requested, because DocxComparer passes null unless
    /// Output.RunValidation is set.
    /// </summary>
    public ValidationResult? RevisionDocxValidationResult { get; }

    public static DocxCompareResult From(FilePath revisionDocxFilePath, ValidationResult? validationResult)
    {
        return new DocxCompareResult(revisionDocxFilePath, validationResult);
    }
}
