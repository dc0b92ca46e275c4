using DocumentFormat.OpenXml.Packaging;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// Loads a story part's SmartArt parts from its <c>r:dm</c>/<c>r:lo</c>/<c>r:qs</c>/<c>r:cs</c> references:
/// the data part's own <c>dgm:dataModel/dgm:ptLst</c>, the diagram drawing's own <c>dsp:drawing/dsp:spTree</c>
/// in document order, the two parts' gated thumbnail <c>@Target</c>s, and the data part's
/// <c>dgm:dataModel/dgm:whole/@modId</c> extension sequence. The reference relates to the host part named
/// in the referencing element's part; the declared part type decides each part's fallback text.
/// </summary>
internal static class DiagramPartLoader
{
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static Lornetec.Docx.Layout.Drawing.DiagramParts Load(DocumentFormat.OpenXml.OpenXmlElement relIds, DocumentFormat.OpenXml.Packaging.OpenXmlPart storyPart, string sourcePath, List<Lornetec.Docx.Layout.Model.Diagnostic> diagnostics)
    {
        return null;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static DocumentFormat.OpenXml.OpenXmlElement Root(DocumentFormat.OpenXml.Packaging.OpenXmlPart storyPart, string relationshipId)
    {
        return null;
    }
}
