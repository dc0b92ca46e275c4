using Lornetec.Utilities.NetStandard.Diagnostics;

namespace Lornetec.Docx.Format.Utils;

public enum SdtType
{
    /// <summary>
    /// Represents an entry within a table of manual/automatic contents.
    /// </summary>
    TableOfContents,

    /// <summary>
    /// Kinds of structured document tag that the code tells apart.
    /// </summary>
    WaterMark,

    CoverPage,

    Other,
}
