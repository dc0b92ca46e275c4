/*
 * Builds one LetterMap per PDF page on top of PdfPig's page factory. ProcessPage reads the page's
 * decoded content bytes into a ContentFrame. It then passes that frame, with the already parsed
 * operations, to LetterMapProcessor, which returns the glyphs and collects Images and Hazards. Any
 * failure other than running out of memory becomes a LetterMap carrying the error text instead of
 * an exception.
 */
using System;
using System.Collections.Generic;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Filters;
using UglyToad.PdfPig.Geometry;
using UglyToad.PdfPig.Graphics.Operations;
using UglyToad.PdfPig.Outline.Destinations;
using UglyToad.PdfPig.Parser;
using UglyToad.PdfPig.Parser.Parts;
using UglyToad.PdfPig.Tokenization.Scanner;
using UglyToad.PdfPig.Tokens;

namespace Lornetec.Bind.Pdf;

internal sealed class LetterMapFactory : BasePageFactory<LetterMap>
{
    public LetterMapFactory(
        IPdfTokenScanner pdfScanner,
        IResourceStore resourceStore,
        ILookupFilterProvider filterProvider,
        IPageContentParser pageContentParser,
        ParsingOptions parsingOptions)
        : base(pdfScanner, resourceStore, filterProvider, pageContentParser, parsingOptions)
    {
    }

    protected override LetterMap ProcessPage(
        int pageNumber,
        DictionaryToken dictionary,
        NamedDestinations namedDestinations,
        MediaBox mediaBox,
        CropBox? cropBox,
        UserSpaceUnit userSpaceUnit,
        PageRotationDegrees rotation,
        TransformationMatrix initialMatrix,
        IReadOnlyList<IGraphicsStateOperation> operations)
    {
        // A failed page comes back with a null frame, no glyphs and a message of the form
        // "TypeName: message". The page is still returned rather than lost.
        try
        {
            // The frame keeps the raw decoded content bytes next to the parsed operations;
            // ReadPageContent below supplies them from the page dictionary.
            var frame = new ContentFrame(
                null,
                -1,
                null,
                null,
                ReadPageContent(dictionary),
                true);

            var processor = new LetterMapProcessor(
                frame,
                pageNumber,
                ResourceStore,
                PdfScanner,
                PageContentParser,
                FilterProvider,
                cropBox,
                userSpaceUnit,
                rotation,
                initialMatrix,
                ParsingOptions);

            var glyphs = processor.Process(pageNumber, operations);
            return new LetterMap(pageNumber, frame, glyphs, null)
            {
                Images = processor.Images,
                Hazards = processor.Hazards,
            };
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            return new LetterMap(pageNumber, null,
                Array.Empty<MappedGlyph>(), ex.GetType().Name + ": " + ex.Message);
        }
    }

    /// <summary>
    /// Returns empty when /Contents is absent. For an array, each indirect-referenced stream is
    /// decoded and appended in order, and entries that are not indirect references are skipped.
    /// Otherwise the single referenced stream is decoded.
    /// </summary>
    private ReadOnlyMemory<byte> ReadPageContent(DictionaryToken page)
    {
        if (!page.TryGet(NameToken.Contents, out var token))
            return ReadOnlyMemory<byte>.Empty;

        if (DirectObjectFinder.TryGet(token, PdfScanner, out ArrayToken? array))
        {
            var streams = new List<byte>();
            for (int i = 0; i < array.Data.Count; i++)
            {
                if (array.Data[i] is IndirectReferenceToken)
                {
                    var stream = DirectObjectFinder.Get<StreamToken>(array.Data[i], PdfScanner);
                    streams.AddRange(stream.Decode(FilterProvider, PdfScanner).ToArray());
                    // The newline keeps the last token of one stream from running into the first
                    // of the next; three indirect streams give A\nB\nC.
                    if (i < array.Data.Count - 1)
                        streams.Add((byte)'\n');
                }
            }
            return streams.ToArray();
        }

        return DirectObjectFinder.Get<StreamToken>(token, PdfScanner)
            .Decode(FilterProvider, PdfScanner);
    }
}
