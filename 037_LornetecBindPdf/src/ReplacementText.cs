using System.Text;
using UglyToad.PdfPig.Graphics.Operations;
using UglyToad.PdfPig.Graphics.Operations.MarkedContent;
using UglyToad.PdfPig.Tokens;

namespace Lornetec.Bind.Pdf;

/// <summary>Where in the source tree a removed glyph's marker property list
/// lives, and which operator carried it.</summary>
internal sealed record ReplacementText(ContentFrame Frame, int Op, bool Named)
{
    /// <summary>The marker properties that carry replacement text; a rewritten
    /// marker drops these and keeps everything else.</summary>
    public static readonly string[] Keys = ["ActualText", "Alt", "E"];

    /// <summary>Re-serializes an inline marker's property list as a BDC
    /// operator without <see cref="Keys"/>.</summary>
    public static string Rewrite(IGraphicsStateOperation op)
    {
        // Only a BDC with an inline property dictionary is rewritten here; anything else refuses,
        // naming the operator.
        if (op is not BeginMarkedContentWithProperties marked || marked.Properties is null)
        {
            throw new RefusedException("unexpectedMarkedContent", op.Operator);
        }

        var sb = new StringBuilder();

        PdfTokenWriter.Write(marked.Name, sb);
        sb.Append(' ');
        PdfTokenWriter.Write(
            DictionaryToken.With(
                marked.Properties.Data
                    .Where(kv => !Keys.Contains(kv.Key))
                    .ToDictionary(kv => kv.Key, kv => kv.Value)),
            sb);
        // Example: /Span holding ActualText and MCID 3 becomes "/Span <</MCID 3 >> BDC". A list
        // emptied of keys still writes "<<>>", so the BDC/EMC pairing stays.
        sb.Append(" BDC");

        return sb.ToString();
    }
}
