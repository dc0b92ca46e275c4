/*
 * Detects tables whose rows sit inside w:sdt or w:customXml wrappers placed directly under w:tbl,
 * either for a single table or for any table of a composite, and reports such a find as info.
 */
using System;
using System.Linq;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Tables;

internal static class SdtRowCheck
{
    public static bool HasSdtRows(IReadOnlyXElement table)
    {
        if (table.Name != XNames.W.tbl)
        {
            throw new ArgumentNullException(nameof(table));
        }

        return
            table.Elements(XNames.W.sdt).Any()
            || table.Elements(XNames.W.customXml).Any();
    }

    public static bool HasSdtRows(Composite.CompositeTable leftTable)
    {
        return leftTable.Tables.Any(HasSdtRows);
    }

    public static void Report(ComparisonState state)
    {
        state.DocxReporting.WriteInfo("SdtRowFound");
    }
}
