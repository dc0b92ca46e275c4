using Lornetec.Docx.Schema;
using Lornetec.Xml;


namespace Lornetec.Docx.Compare
{
    internal static class MarkupClass
    {
        public static readonly XName[] ZeroWeightElements = new XName[] { XNames.W.bookmarkStart, XNames.W.bookmarkEnd, XNames.W.commentRangeStart, XNames.W.commentRangeEnd, XNames.W.commentReference };

        public static readonly XName[] BasicContent = new XName[] { XNames.W.pPr, XNames.W.rPr, XNames.W.r, XNames.W.t, XNames.W.delText, XNames.W.br, XNames.W.cr, XNames.W.tab, XNames.W.ptab, XNames.W.noBreakHyphen, XNames.W.softHyphen, XNames.W.sym, XNames.W.dayShort, XNames.W.monthShort, XNames.W.yearShort, XNames.W.dayLong, XNames.W.monthLong, XNames.W.yearLong };

        public static readonly XName[] CommentReferences = new XName[] { XNames.W.commentReference, XNames.W.commentRangeStart, XNames.W.commentRangeEnd };

        public static readonly XName[] FieldMarkup = new XName[] { XNames.W.instrText, XNames.W.delInstrText, XNames.W.fldChar };

        public static readonly XName[] MoveRangeElements = new XName[] { XNames.W.moveFromRangeStart, XNames.W.moveFromRangeEnd, XNames.W.moveToRangeStart, XNames.W.moveToRangeEnd };

        public static readonly XName[] StyleElements = new XName[] { XNames.W.pPr, XNames.W.rPr, XNames.W.sectPr, XNames.W.tblGrid, XNames.W.tblPr, XNames.W.tblPrEx, XNames.W.tcPr, XNames.W.trPr };

        public static readonly XName[] StyleRevisionsElements = new XName[] { XNames.W.pPrChange, XNames.W.rPrChange, XNames.W.sectPrChange, XNames.W.tblGridChange, XNames.W.tblPrChange, XNames.W.tblPrExChange, XNames.W.tcPrChange, XNames.W.trPrChange };

        public static readonly XName[] VmlShapeIds = new XName[] { XNames.VML.shape, XNames.VML.group, XNames.VML.rect, XNames.VML.oval, XNames.VML.roundrect };

    }
}
