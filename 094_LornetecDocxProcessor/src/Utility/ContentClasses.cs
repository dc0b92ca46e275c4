/*
 * Fixed element-name lists used to classify WordprocessingML content.
 */
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Processor.Utility;

using Lornetec.Docx.Schema.XNames;

internal static class ContentClasses
{
    /// <summary>
    /// Elements that hold paragraphs and tables: body, table cells, text boxes, headers, footers,
    /// footnotes and endnotes.
    /// </summary>
    public static readonly XName[] BlockLevelContentContainers =
        {
            W.body,
            W.tc,
            W.txbxContent,
            W.hdr,
            W.ftr,
            W.endnote,
            W.footnote,
        };

    /// <summary>
    /// Elements that can appear inside a run, including markup-compatibility alternate content.
    /// </summary>
    public static readonly XName[] SubRunLevelContent =
        {
            W.br,
            W.cr,
            W.dayLong,
            W.dayShort,
            W.drawing,
            W.drawing,
            W.monthLong,
            W.monthShort,
            W.noBreakHyphen,
            W.ptab,
            W.pgNum,
            W.pict,
            W.softHyphen,
            W.sym,
            W.t,
            W.tab,
            W.yearLong,
            W.yearShort,
            MC.AlternateContent,
        };
}
