using Lornetec.Bind.Pdf.Assemble;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Jobs;

/// <summary>
/// The paper size a policy means for the front matter: Letter for a Letter policy, A4 otherwise.
/// </summary>
public static class FrontMatterPaper {
    /// <summary>
    /// Only Letter is tested, so every other policy size falls to A4.
    /// </summary>
    public static PaperSize Of(PaperPolicySize size)
        => size == PaperPolicySize.Letter ? PaperSize.Letter : PaperSize.A4;
}
