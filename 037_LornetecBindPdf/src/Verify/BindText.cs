using System.Text;
using Lornetec.Bind.Text;
using Lornetec.PDF.Qpdf;
using Lornetec.PDF.Qpdf.Models;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Bind.Pdf.Verify;

/// <summary>
/// Takes the text that assembly drew (stamps and watermark) out of the output file, so the file can be
/// judged without it.
/// </summary>
internal static class BindText
{
    /// <summary>The standard Type 1 fonts a drawn run may use.</summary>
    static readonly HashSet<string> StandardFonts =
    [
        "/Helvetica",
        "/Helvetica-Bold",
        "/Helvetica-Oblique",
        "/Helvetica-BoldOblique",
        "/Times-Roman",
        "/Times-Bold",
        "/Times-Italic",
        "/Times-BoldItalic",
        "/Courier",
        "/Courier-Bold",
        "/Courier-Oblique",
        "/Courier-BoldOblique"
    ];

    /// <summary>The file judged as though assembly's own drawn text was not there.</summary>
    ///
    /// <returns>
    /// The bytes, and for each page that was cut, the number of ranges cut from it. Null when nothing
    /// was drawn or nothing could be cut.
    /// </returns>
    public static (byte[] Bytes, Dictionary<int, int> Kept)? Without(VerifyContext context, IEnumerable<int> pages)
    {
        if (context.Drawn is not { } rc)
        {
            return null;
        }

        QPdfDoc doc = QPdfDoc.Load(new FilePath(context.Output.Path));
        try
        {
            Dictionary<int, int> kept = [];
            foreach (int page in pages)
            {
                // Stamps are cut only on pages VerifyGeometry.Whole accepts; the watermark is
                // sought on every page.
                List<string> removed = VerifyGeometry.Whole(context, page)
                    ? [.. rc.Stamps.Where(s => s.Page == page).Select(s => s.Text)]
                    : [];
                if (rc.Watermark is { } watermark)
                {
                    removed.Add(watermark);
                }

                bool any = removed.Count > 0;
                if (any)
                {
                    // Terms become WinAnsi bytes read one per character, the form compared with Tj
                    // string operands. Pages are 1-based here, 0-based in GetPage.
                    int cut = CutTerms(doc, doc.GetPage(page - 1), [.. removed.Select(Win1252)]);
                    // Pages where nothing was cut are left out of the counts.
                    any &= cut > 0;
                    if (any)
                    {
                        kept[page] = cut;
                    }
                }
            }

            if (kept.Count == 0)
            {
                return null;
            }

            using MemoryStream stream = new();
            doc.Save(stream, false);
            return (stream.ToArray(), kept);
        }
        finally
        {
            doc.Dispose();
        }
    }

    /// <summary>
    /// Flags every page whose object count differs between the two files by other than the ranges
    /// that were cut from it.
    /// </summary>
    public static List<CheckFinding>? SameReading(PdfiumFile output, PdfiumFile judged, IReadOnlyDictionary<int, int> cut)
    {
        // Differing page counts give one finding on page 1 and no per-page comparison.
        if (output.PageCount != judged.PageCount)
        {
            return new List<CheckFinding>
            {
                new(1, "unreadable", null, "page count differs once assembly's text is taken out")
            };
        }

        List<CheckFinding> findings = [];
        for (int page = 1; page <= output.PageCount; page++)
        {
            using PdfiumFilePage onOutput = output.Page(page);
            using PdfiumFilePage onJudged = judged.Page(page);
            // Each cut range counts as one object fewer; a page with nothing cut must keep its
            // object count exactly.
            if (onOutput.ObjectCount() - cut.GetValueOrDefault(page) != onJudged.ObjectCount())
            {
                findings.Add(new CheckFinding(
                    page, "unreadable", null, "page reads differently once assembly's text is taken out"));
            }
        }

        return findings;
    }

    /// <summary>
    /// Cuts the drawn runs showing one of <paramref name="removed"/> (and the white box before a run)
    /// out of the last content stream of a page whose contents are wrapped in <c>q</c> ... <c>Q</c>.
    /// Returns the number of ranges cut.
    /// </summary>
    static int CutTerms(QPdfDoc doc, QPdfPage page, HashSet<string> removed)
    {
        QPdfArray? array = page.Contents as QPdfArray;
        // Anything but an array of three or more streams is left untouched and counts as nothing
        // cut.
        if (array is null || array.Length < 3 || array.Items.Any(o => o is not QPdfStream))
        {
            return 0;
        }

        List<QPdfStream> streams = array.Items.Cast<QPdfStream>().ToList();
        List<byte[]> data;
        IReadOnlyList<ContentOp> first, last, body;
        try
        {
            data = [.. streams.Select(s => s.GetData(QPdfStreamDecodeLevel.Generalized))];
            first = ContentLexer.Parse(data[0]);
            last = ContentLexer.Parse(data[^1]);
            // A newline after each stream keeps tokens from joining across stream boundaries.
            body = ContentLexer.Parse([.. data.SelectMany(d => d.Append((byte)'\n'))]);
        }
        catch (Exception e) when (e is ContentSyntaxException or InvalidOperationException or QPdfException)
        {
            return 0;
        }

        // The first stream must hold only q, optionally with cm, and the last must open with Q;
        // only what follows that Q is searched.
        if (first is not [{ Name: "q" }] and not [{ Name: "q" }, { Name: "cm" }]
            || last is not [{ Name: "Q" }, ..])
        {
            return 0;
        }

        // Offset of the last stream in the joined body, counting one newline per earlier stream;
        // streams of 10 and 50 bytes put it at 62.
        int start = data[..^1].Sum(d => d.Length + 1);
        int tail = body.Count - last.Count - 1;
        // Cut offsets come from parsing the last stream alone, so it must parse the same as inside
        // the joined body: the operator before it ends by start, and each of its operators sits at
        // its own offset plus start.
        if (tail < 0 || body[tail].End > start
            || last.Where((o, k) => body[tail + 1 + k].Name != o.Name
                || body[tail + 1 + k].Start != o.Start + start).Any())
        {
            return 0;
        }

        QPdfDict? resources = page.GetHandle().GetInheritedOrDefault("/Resources") as QPdfDict;
        QPdfDict? fonts = resources is not null && resources.HasKey("/Font")
            ? resources.GetKey("/Font") as QPdfDict
            : null;
        // Depth carried in from every earlier operator; runs are cut only at depth 0, outside any
        // marked-content sequence.
        int depth = body.Take(tail + 1).Aggregate(0, Step);
        List<(int, int)> cut = [];
        for (int k = 0; k < last.Count; k++)
        {
            depth = Step(depth, last[k]);
            // A white box is cut only when a matching run follows right after it.
            int gap = WhiteFill(last.Skip(k).Take(7).ToList()) ? 7 : 0;
            if (depth == 0 && k + gap + 5 < last.Count
                && Run(last.Skip(k + gap).Take(6).ToList(), fonts, removed))
            {
                if (gap > 0)
                {
                    cut.Add((last[k].Start, last[k + 6].End));
                }

                // Only the Tj is cut, so BT, Tf, colour, Td and ET remain as a text object that
                // shows nothing.
                cut.Add((last[k + gap + 4].Start, last[k + gap + 4].End));
                // Jumps past the run's ET; the skipped operators hold no marked-content operators,
                // so depth is unaffected.
                k += gap + 5;
            }
        }

        if (cut.Count == 0)
        {
            return 0;
        }

        // Ranges are ascending and non-overlapping, because k only grows.
        List<byte> remaining = [];
        int at = 0;
        foreach ((int cutFrom, int cutTo) in cut)
        {
            remaining.AddRange(data[^1][at..cutFrom]);
            at = cutTo;
        }

        remaining.AddRange(data[^1][at..]);

        QPdfArray replacement = doc.CreateArray();
        foreach (QPdfStream p in array.Items.Take(array.Length - 1))
        {
            replacement.Add(p);
        }

        // Earlier streams stay as they are; only the last is replaced.
        replacement.Add(doc.CreateStream([.. remaining]));
        page.GetHandle().ReplaceKey("/Contents", replacement);
        // The box and the Tj count as separate ranges, as SameReading subtracts them.
        return cut.Count;
    }

    /// <summary>The marked-content nesting depth after <paramref name="o"/>.</summary>
    static int Step(int depth, ContentOp o) => o.Name switch
    {
        "BMC" or "BDC" => depth + 1,
        "EMC" => Math.Max(0, depth - 1),
        _ => depth,
    };

    /// <summary>
    /// A rectangle filled white and stroked black in its own graphics state.
    /// </summary>
    static bool WhiteFill(List<ContentOp> ops) => ops is
    [
        { Name: "q", Operands.Count: 0 },
        { Name: "g", Operands: [{ Kind: OperandKind.Number, Number: 1 }] },
        { Name: "G", Operands: [{ Kind: OperandKind.Number, Number: 0 }] },
        { Name: "w", Operands: [{ Kind: OperandKind.Number }] },
        { Name: "re", Operands: [{ Kind: OperandKind.Number }, { Kind: OperandKind.Number }, { Kind: OperandKind.Number }, { Kind: OperandKind.Number }] },
        { Name: "B", Operands.Count: 0 },
        { Name: "Q", Operands.Count: 0 },
    ];

    /// <summary>
    /// One drawn run: <c>BT</c>, <c>Tf</c> in a <c>/Bind</c> standard font, a gray or RGB fill colour,
    /// <c>Td</c>, <c>Tj</c> showing one of <paramref name="removed"/>, and <c>ET</c>.
    /// </summary>
    static bool Run(List<ContentOp> ops, QPdfDict? fonts, HashSet<string> removed)
    {
        if (ops is not
            [
                { Name: "BT", Operands.Count: 0 },
                { Name: "Tf", Operands: [{ Kind: OperandKind.Name } name, { Kind: OperandKind.Number }] },
                { Name: "g", Operands: [{ Kind: OperandKind.Number }] }
                    or { Name: "rg", Operands: [{ Kind: OperandKind.Number }, { Kind: OperandKind.Number }, { Kind: OperandKind.Number }] },
                { Name: "Td", Operands: [{ Kind: OperandKind.Number }, { Kind: OperandKind.Number }] },
                { Name: "Tj", Operands: [{ Kind: OperandKind.String } show] },
                { Name: "ET", Operands.Count: 0 },
            ])
        {
            return false;
        }

        if (!name.Text.StartsWith("/Bind", StringComparison.Ordinal) || fonts is null || !fonts.HasKey(name.Text))
        {
            return false;
        }

        return fonts.GetKey(name.Text) is QPdfDict font && ClosedStandardFont(font) && removed.Contains(show.Text);
    }

    /// <summary>
    /// A font dictionary with exactly <c>/Type /Font</c>, <c>/Subtype /Type1</c>,
    /// <c>/Encoding /WinAnsiEncoding</c> and a standard <c>/BaseFont</c>.
    /// </summary>
    static bool ClosedStandardFont(QPdfDict font)
    {
        // Keys are sorted first, so their order does not matter; any extra key rejects the font.
        if (!font.GetKeys().Order(StringComparer.Ordinal).SequenceEqual(["/BaseFont", "/Encoding", "/Subtype", "/Type"]))
        {
            return false;
        }

        return font.GetKey("/Type") is QPdfName { Value: "/Font" }
            && font.GetKey("/Subtype") is QPdfName { Value: "/Type1" }
            && font.GetKey("/Encoding") is QPdfName { Value: "/WinAnsiEncoding" }
            && font.GetKey("/BaseFont") is QPdfName baseFont
            && StandardFonts.Contains(baseFont.Value);
    }

    /// <summary>The text as WinAnsi bytes, read back one character per byte.</summary>
    static string Win1252(string text) => Encoding.Latin1.GetString([.. text.Select(WinAnsiEncoding.ToByte)]);
}
