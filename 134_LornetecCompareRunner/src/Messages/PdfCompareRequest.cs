using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareRunner.Messages;

/// <summary>
/// This message takes in two input pdf files and performs comparison.
/// </summary>
[Serializable]
[DataContract]
public record PdfCompareRequest : RequestBase
{
    /// <summary>
    /// Backing fields let the init accessors run the PDF check on every assignment, including
    /// object initializers.
    /// </summary>
    private FilePath _leftPdfPath;
    private FilePath _rightPdfPath;

    /// <summary>
    /// Path to the left pdf file.
    /// </summary>
    [DataMember]
    public required FilePath LeftPdfPath
    {
        get => _leftPdfPath;
        // Any value assigned through the initializer must pass the PDF check.
        init => _leftPdfPath = AssertIsPdf(value);
    }

    /// <summary>
    /// Path to right pdf file.
    /// </summary>
    [DataMember]
    public required FilePath RightPdfPath
    {
        get => _rightPdfPath;
        init => _rightPdfPath = AssertIsPdf(value);
    }

    /// <summary>
    /// Settings used for the pdf comparison.
    /// </summary>
    [DataMember]
    public PdfCompareSettings PdfCompareSettings { get; init; }

    /// <summary>
    /// Constructor.
    /// </summary>
    public PdfCompareRequest(ContextId ContextId) : base(ContextId)
    {
        // Fields start empty, which bypasses the PDF check; the required modifier forces callers
        // to assign real paths through the checked init accessors.
        _leftPdfPath = string.Empty;
        _rightPdfPath = string.Empty;
        // Settings default to a fresh instance so a request built without them still carries
        // usable settings.
        PdfCompareSettings = new PdfCompareSettings();
    }
    
    /// <summary>
    /// Copy constructor for with expressions.
    /// </summary>
    /// <param name="original"></param>
    [SetsRequiredMembers]
    protected PdfCompareRequest(PdfCompareRequest original)
        : base(original)
    {
        // Fields are copied directly rather than through the init accessors, so a copy does not
        // run the PDF check again.
        _leftPdfPath = original._leftPdfPath;
        _rightPdfPath = original._rightPdfPath;
        // The settings instance is shared with the original, not cloned.
        PdfCompareSettings = original.PdfCompareSettings;
    }

    /// <summary>
    /// Helper method to ensure the provided file path is pdf file.
    /// </summary>
    /// <param name="filePath"></param>
    /// <returns></returns>
    private static FilePath AssertIsPdf(FilePath filePath)
    {
        // The message text is built from the parameter name, so a failure reads "filePath.IsPdf()"
        // whichever side was wrong.
        Assert.That(filePath.IsPdf(), nameof(filePath) + ".IsPdf()");

        return filePath;
    }

    /// <summary>
    /// Deconstructs the context id.
    /// </summary>
    /// <param name="ContextId"></param>
    public void Deconstruct(out ContextId ContextId)
    {
        // Only the context id is deconstructed, so positional patterns on this record match one
        // element.
        ContextId = base.ContextId;
    }
}
