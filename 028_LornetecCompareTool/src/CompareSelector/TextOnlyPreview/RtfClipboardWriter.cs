using System.IO;
using Aspose.Words;
using System.Windows;
using Lornetec.Utilities.NetStandard.Extensions;

namespace  Lornetec.CompareTool.CompareSelector.TextOnlyPreview;

/// <summary>
/// Puts an Aspose document on the clipboard as RTF.
/// </summary>
/// <remarks>
/// The document is saved as RTF into a <see cref="MemoryStream"/>, read back as text, and handed to
/// <see cref="Clipboard.SetText(string, TextDataFormat)"/> with <see cref="TextDataFormat.Rtf"/>.
/// Putting the result on the clipboard happens on the caller's thread, so this <b>must</b> be
/// called on an STA thread — i.e. the UI thread in practice.
/// </remarks>
internal static class RtfClipboardWriter
{
    public static void WriteToClipboard(Document document)
    {
        ArgumentNullException.ThrowIfNull(document);
        using var stream = new MemoryStream();
        // The stream is rewound after saving so that the reader starts at the beginning of the RTF
        // text.
        document.Save(stream, SaveFormat.Rtf);
        stream.Position = 0;
        using var reader = new StreamReader(stream);
        Clipboard.SetText(reader.ReadToEnd(), TextDataFormat.Rtf);
    }
}
