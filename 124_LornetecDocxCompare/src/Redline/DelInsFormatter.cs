using System.Linq;
using Lornetec.Docx.Common.Settings;
using Lornetec.Docx.Format;
using Lornetec.Docx.Processor;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using XElement = Lornetec.Xml.XElement;

namespace Lornetec.Docx.Compare.Redline;

public sealed class DelInsFormatter
{
    private readonly RedlineSettings _redlineSettings;

    public DelInsFormatter(RedlineSettings redlineSettings)
    {
        _redlineSettings = redlineSettings;
    }

    public void FormatDeletes(DocxDocument document)
    {
        // Get all elements now and convert to an array,
        // because we are about to modify the tree.
        foreach (XElement element in document.ContentParts.SelectMany(part => part.XRoot.AssertNotNull().Descendants(XNames.W.del)).ToArray())
        {
            FormatDelete(element);
        }
    }

    public void FormatDeletes(XElement element)
    {
        // Get all elements now and convert to an array,
        // because we are about to modify the tree.

        foreach (XElement item in element.Descendants(XNames.W.del).ToArray())
        {
            FormatDelete(item);
        }
    }

    public void FormatInserts(DocxDocument document)
    {
        // Get all elements now and convert to an array,
        // because we are about to modify the tree.
        foreach (XElement element in document.ContentParts.SelectMany(part => part.XRoot.AssertNotNull().Descendants(XNames.W.ins)).ToArray())
        {
            FormatInsert(element);
        }
    }

    public void FormatInserts(XElement element)
    {
        // Get all elements now and convert to an array,
        // because we are about to modify the tree.
        foreach (XElement item in element.Descendants(XNames.W.ins).ToArray())
        {
            FormatInsert(item);
        }
    }

    /// <summary>
    /// Unwraps a deletion: each child is restyled and marked, then moved out in place of the
    /// wrapper.
    /// </summary>
    private void FormatDelete(XElement deletion)
    {
        var children = deletion.Elements().ToArray();

        foreach (var item in children)
        {
            // Deleted text must become plain text, or it would still render as a deletion once its
            // wrapper is gone.
            ConvertDelText(item);
            FormatRun(item, _redlineSettings.TextDeletion);

            // The attribute keeps the revision kind after the wrapper is removed.
            item.Add(new XAttribute(DR.customRevision, "delete"));
        }

        // Children are added after the wrapper before it is removed, so their position in the
        // parent is kept.
        deletion.AddAfterSelf(children);
        deletion.Remove();
    }

    private static void ConvertDelText(XElement element)
    {
        foreach (var delText in element.Elements(XNames.W.delText).ToArray())
        {
            var newText =
                new XElement(XNames.W.t, new object[] { delText.Attributes().ToArray(), delText.Value });
            delText.AddAfterSelf(newText);
            delText.Remove();
        }
    }

    /// <summary>
    /// Same unwrapping as deletions, without text conversion since inserted text is already plain.
    /// </summary>
    private void FormatInsert(XElement insertion)
    {
        var children = insertion.Elements().ToArray();

        foreach (var item in children)
        {
            FormatRun(item, _redlineSettings.TextInsertion);
            item.Add(new XAttribute(DR.customRevision, "insert"));
        }

        insertion.AddAfterSelf(children);
        insertion.Remove();
    }

    public static void FormatRun(XElement run, RedlineTextStyle style)
    {
        // Only runs get styling; other children are still moved out and marked by the caller.
        if (run.Name != XNames.W.r)
        {
            return;
        }

        var rPr = run.GetOrCreateElement(XNames.W.rPr);
        RedlineRunFormatter.FormatRunProperties(rPr, style);
    }
}
