/*
 * Declares XName and ComplexTypeReference constants for the wordprocessing-group namespace, a
 * smaller set than WP.
 */
using Lornetec.Xml;

// ReSharper disable InconsistentNaming
#pragma warning disable SYSLIB1054
namespace Lornetec.Docx.Schema.XNames;

public static class WPG
{
    #region Defined names

    /// <summary>
    /// This must precede the fields below, which read it during type initialization.
    /// </summary>
    static readonly XNamespace nsWordprocessingGroup =
        "http://schemas.microsoft.com/office/word/2010/wordprocessingGroup";
    /// <summary>
    /// cNvPr, xfrm and the other names reuse local names found in WP. XName equality includes the
    /// namespace, so WPG.cNvPr never equals WP.cNvPr.
    /// </summary>
    public static readonly XName cNvPr = nsWordprocessingGroup + nameof(cNvPr);
    public static readonly XName cNvFrPr = nsWordprocessingGroup + nameof(cNvFrPr);
    public static readonly XName xfrm = nsWordprocessingGroup + nameof(xfrm);
    public static readonly XName extLst = nsWordprocessingGroup + nameof(extLst);
    public static readonly XName wpg = nsWordprocessingGroup + nameof(wpg);
    public static readonly XName grpSp = nsWordprocessingGroup + nameof(grpSp);
    public static readonly XName graphicFrame = nsWordprocessingGroup + nameof(graphicFrame);
    public static readonly XName contentPart = nsWordprocessingGroup + nameof(contentPart);

    #endregion

    #region Defined types

    public static readonly ComplexTypeReference CT_GraphicFrame = nsWordprocessingGroup + nameof(CT_GraphicFrame);
    public static readonly ComplexTypeReference CT_WordprocessingGroup =
        nsWordprocessingGroup + nameof(CT_WordprocessingGroup);

    #endregion
}
