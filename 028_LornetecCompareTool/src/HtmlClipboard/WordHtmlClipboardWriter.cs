/*
 * Builds an HTML clipboard payload from an embedded template plus caller-supplied head and body
 * markup, then places it on the clipboard. BuildClipboardHtml computes the UTF-8 byte offsets of
 * the HTML start, fragment start, fragment end and HTML end, writes them into the template's
 * placeholders and appends the content. WriteToClipboard passes the result to a short-lived STA
 * thread.
 */
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;

namespace Lornetec.CompareTool.HtmlClipboard;

public class WordHtmlClipboardWriter
{
    public static void WriteToClipboard(string headContent, string bodyContent)
    {
        ClipboardSetDataAsHtmlText(BuildClipboardHtml(headContent, bodyContent));
    }

    internal static string BuildClipboardHtml(string headContent, string bodyContent)
    {
        string template = new StreamReader(typeof(WordHtmlClipboardWriter).Assembly.GetManifestResourceStream("Lornetec.CompareTool.HtmlClipboard.ClipboardTemplate.tmpl")!).ReadToEnd();

        int htmlTagIndex = template.IndexOf("<html", StringComparison.Ordinal);
        // Offsets are UTF-8 byte counts, not character counts. Each placeholder such as {staHtml0}
        // is ten characters long and is replaced by exactly ten digits, so the byte counts taken
        // from the unreplaced template stay correct afterwards.
        int staHtml0Index = Encoding.UTF8.GetByteCount(template[..htmlTagIndex]);
        int staFrag0Index = Encoding.UTF8.GetByteCount(template) + Encoding.UTF8.GetByteCount(headContent) + Encoding.UTF8.GetByteCount("\n</head><body>\n<!--StartFragment-->\n");
        int endFrag0Index = staFrag0Index + Encoding.UTF8.GetByteCount(bodyContent);
        int endHtml0Index = endFrag0Index + Encoding.UTF8.GetByteCount("\n<!--EndFragment-->\n</body>\n</html>");

        template = template
            .Replace("{staHtml0}", ToFixed10(staHtml0Index))
            .Replace("{staFrag0}", ToFixed10(staFrag0Index))
            .Replace("{endFrag0}", ToFixed10(endFrag0Index))
            .Replace("{endHtml0}", ToFixed10(endHtml0Index));

        return $"{template}{headContent}\n</head><body>\n<!--StartFragment-->\n{bodyContent}\n<!--EndFragment-->\n</body>\n</html>";
    }
    
    /// <summary>
    /// Example: 157 becomes 0000000157.
    /// </summary>
    private static string ToFixed10(int i) => i.ToString(CultureInfo.InvariantCulture).PadLeft(10, '0');

    private static void ClipboardSetDataAsHtmlText(string? value)
    {
        // Clipboard access needs an STA thread, so the data is set on a new STA thread, and Join
        // blocks the caller until it has finished.
        var thread = new Thread(() =>
        {
            var data = new DataObject();
            data.SetData(DataFormats.Html, value, autoConvert: false);

            Clipboard.SetDataObject(data, copy: true);
        });

        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        thread.Join();
    }
}
