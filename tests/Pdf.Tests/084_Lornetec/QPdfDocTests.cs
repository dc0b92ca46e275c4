/*
 * Exercises the QPdfDoc wrapper on small PDFs built with PdfPig. The tests cover copying and
 * appending pages, saving to a stream or file, password encryption, embedded files, new
 * dictionaries read as annotations, and the LZW filter. Results are read back with PdfPig or by
 * reloading into QPdfDoc. MakePdf labels page n "Page n", so page order after a copy is checked by
 * text. SpecLzwEncode is a separate LZW encoder, so PdfFilters is checked against a stream it did
 * not write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lornetec.PDF.Qpdf;
using Lornetec.PDF.Qpdf.Models;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

namespace Lornetec.Pdf.Tests
{
    public class QPdfDocTests
    {
        /// <summary>A PDF whose page n (1-based) shows "Page n".</summary>
        private static byte[] MakePdf(int pages)
        {
            var builder = new PdfDocumentBuilder();
            var font = builder.AddStandard14Font(Standard14Font.Helvetica);
            // Pages are counted from 1 so the text matches the 1-based label.
            for (var i = 1; i <= pages; i++)
            {
                var page = builder.AddPage(PageSize.A4);
                page.AddText($"Page {i}", 12, new UglyToad.PdfPig.Core.PdfPoint(72, 720), font);
            }
            return builder.Build();
        }

        private static string[] PageTexts(byte[] pdf)
        {
            using var doc = PdfDocument.Open(pdf);
            return doc.GetPages().Select(p => p.Text).ToArray();
        }

        private static byte[] SaveToBytes(QPdfDoc doc)
        {
            using var output = new MemoryStream();
            doc.Save(output);
            return output.ToArray();
        }

        [Fact]
        public void FilterPages_CopiesChosenPagesInGivenOrder()
        {
            using var source = QPdfDoc.Load(new MemoryStream(MakePdf(3)));
            using var output = QPdfDoc.CreateEmpty();

            // Indices are 0-based and may repeat, so {2, 0, 2} gives "Page 3", "Page 1", "Page 3".
            output.AppendPagesFrom(source, new[] { 2, 0, 2 });

            Assert.Equal(3, output.PageCount);
            Assert.Equal(new[] { "Page 3", "Page 1", "Page 3" }, PageTexts(SaveToBytes(output)));
        }

        [Fact]
        public void AppendPagesFrom_AllPagesOfEachSource_AndSaveToFile()
        {
            using var first = QPdfDoc.Load(new MemoryStream(MakePdf(2)));
            using var second = QPdfDoc.Load(new MemoryStream(MakePdf(1)));
            using var merged = QPdfDoc.CreateEmpty();

            // Pages are appended in call order, so the two pages of first come before the single
            // page of second.
            merged.AppendPagesFrom(first);
            merged.AppendPagesFrom(second);

            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".pdf");
            try
            {
                merged.Save(path, objectStreams: true);
                Assert.Equal(new[] { "Page 1", "Page 2", "Page 1" }, PageTexts(File.ReadAllBytes(path)));

                using var reloaded = QPdfDoc.Load(path);
                Assert.Equal(3, reloaded.PageCount);
                // PageSize.A4 is about 595.28 points wide; precision 0 compares after rounding to
                // 595.
                Assert.Equal(595, reloaded.GetPage(0).MediaBox.Width, 0);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void DrawText_OnNewPage_IsReadableText()
        {
            using var doc = QPdfDoc.CreateEmpty();

            // The page is built by chaining DrawText on NewPage and is then added by
            // AppendToDocument. The parentheses in the text check that PDF literal-string
            // delimiters survive into the content stream.
            doc.NewPage(612, 792)
               .DrawText(Lornetec.PDF.Qpdf.Models.QPdfStandardFont.Helvetica, 12, 72, 700, "Hello (qpdf)")
               .AppendToDocument();

            Assert.Equal(new[] { "Hello (qpdf)" }, PageTexts(SaveToBytes(doc)));
        }

        [Fact]
        public void EmbedFile_RoundTripsThroughSave()
        {
            using var doc = QPdfDoc.Load(new MemoryStream(MakePdf(1)));
            // b.txt is embedded before a.txt, yet reading back gives a.txt first. So files[1] is
            // b.txt, holding {1, 2, 3}.
            doc.EmbedFile("b.txt", new byte[] { 1, 2, 3 });
            doc.EmbedFile("a.txt", new byte[] { 4 });

            using var reloaded = QPdfDoc.Load(new MemoryStream(SaveToBytes(doc)));
            var files = reloaded.EnumerateEmbeddedFiles().Select(f => (f.Name, f.Data)).ToList();

            // Names are kept sorted in the name tree.
            Assert.Equal(new[] { "a.txt", "b.txt" }, files.Select(f => f.Name));
            Assert.Equal(new byte[] { 1, 2, 3 }, files[1].Data);
        }

        [Fact]
        public void Load_NotAPdf_ThrowsQPdfException()
        {
            // Four bytes with no PDF header must fail with a QPdfException or a subtype.
            Assert.ThrowsAny<QPdfException>(() => QPdfDoc.Load(new MemoryStream(new byte[] { 1, 2, 3, 4 })));
        }

        [Fact]
        public void Load_EncryptedWithWrongPassword_ThrowsPasswordException()
        {
            using var doc = QPdfDoc.Load(new MemoryStream(MakePdf(1)));
            using var encrypted = new MemoryStream();
            // "user" is the user password and "owner" the owner password. Only the user password
            // is used to open the file below.
            doc.Save(encrypted, encryption: new QpdfSaveEncryption.SetPassword("user", "owner"));

            // A wrong password must give the password-specific exception, not just any
            // QPdfException.
            Assert.Throws<QPdfPasswordException>(() => QPdfDoc.Load(new MemoryStream(encrypted.ToArray()), "wrong"));

            using var opened = QPdfDoc.Load(new MemoryStream(encrypted.ToArray()), "user");
            // The reopened document still records its encryption in the trailer.
            Assert.True(opened.Trailer.HasKey("/Encrypt"));
            Assert.Equal(1, opened.PageCount);
        }

        [Fact]
        public void LibraryVersion_IsReported()
        {
            // Only a leading major.minor is required. Anything after it is accepted.
            Assert.Matches(@"^\d+\.\d+", QPdfDoc.LibraryVersion);
        }

        [Fact]
        public void AnnotationName_IsTheNmTextString()
        {
            using var doc = QPdfDoc.CreateEmpty();
            // The /NM entry holds a string, and Name must return it as a QPdfString with the same
            // value.
            var annot = doc.CreateDict();
            annot.ReplaceKey("/Subtype", doc.CreateName("/Text"));
            annot.ReplaceKey("/NM", doc.CreateString("note-1"));

            Assert.Equal("note-1", Assert.IsType<QPdfString>(QPdfAnnotationDict.FromHandle(annot).Name).Value);
        }

        [Fact]
        public void MergedFieldAndWidgetName_IsTheNmTextString()
        {
            using var doc = QPdfDoc.CreateEmpty();
            // A dictionary with both a field name /T and /Subtype /Widget is a merged field and
            // widget. The factory's result must also act as an annotation whose Name comes from
            // /NM, not /T.
            var widget = doc.CreateDict();
            widget.ReplaceKey("/Subtype", doc.CreateName("/Widget"));
            widget.ReplaceKey("/T", doc.CreateString("field"));
            widget.ReplaceKey("/NM", doc.CreateString("widget-1"));

            var annot = Assert.IsAssignableFrom<IQPdfAnnotationDict>(QPdfFieldDictFactory.FromHandle(widget));
            Assert.Equal("widget-1", Assert.IsType<QPdfString>(annot.Name).Value);
        }

        /// <summary>
        /// LZW as the PDF spec writes it (EarlyChange 1): 9-bit codes, MSB first, a clear code first,
        /// and the first 10-, 11- and 12-bit codes are the ones after table entries 511, 1023, 2047.
        /// </summary>
        private static byte[] SpecLzwEncode(byte[] data)
        {
            var output = new List<byte>();
            // Every byte 0..255 maps to one char, so a byte sequence and its string key match one
            // to one.
            var table = new Dictionary<string, int>();
            for (var i = 0; i < 256; i++)
                table[((char)i).ToString()] = i;
            // Codes 256 and 257 are the clear and end-of-data codes, so the first new table entry
            // is 258. Codes start 9 bits wide.
            int width = 9, nextCode = 258, bitCount = 0;
            long bits = 0;
            void Emit(int code)
            {
                // Appends the code's width bits below the pending ones. Bits above the pending
                // count stay in the long but are cut off by the byte casts.
                bits = bits << width | (long)code;
                bitCount += width;
                // Writes each full byte from the top of the pending bits. For example, with 9
                // pending bits, bits >> 1 is written and 1 bit stays pending.
                for (; bitCount >= 8; bitCount -= 8)
                    output.Add((byte)(bits >> bitCount - 8));
            }
            void Added()
            {
                // Width grows as soon as nextCode reaches 512, 1024 or 2048. For example, once
                // entry 511 is stored, the next code written is 10 bits.
                if (++nextCode is 512 or 1024 or 2048)
                    width++;
            }

            Emit(256);
            // Seeds the prefix with the first byte, so empty data would throw. RandomBytes never
            // passes an empty array.
            var w = ((char)data[0]).ToString();
            foreach (var b in data.Skip(1))
            {
                var wc = w + (char)b;
                if (table.ContainsKey(wc))
                {
                    w = wc;
                    continue;
                }
                // Writes the longest known prefix and stores the prefix plus the new byte as the
                // next entry.
                Emit(table[w]);
                table[wc] = nextCode;
                Added();
                w = ((char)b).ToString();
            }
            // Added after the last code counts the entry a reader makes on reading it. That way,
            // code 257 is written at the width the reader expects.
            Emit(table[w]);
            Added();
            Emit(257);
            // Pads the final partial byte with zero bits on the right.
            if (bitCount > 0)
                output.Add((byte)(bits << 8 - bitCount));
            return output.ToArray();
        }

        private static byte[] RandomBytes(int count)
        {
            var data = new byte[count];
            // Seed 1 gives the same bytes on every run. At most one entry is added per byte after
            // the first, so 3000 bytes stay below code 4096 and no clear code is needed. Random
            // data adds entries on almost every byte, which carries the codes well past 512.
            new Random(1).NextBytes(data);
            return data;
        }

        [Fact]
        public void LzwDecode_StreamPastTheTenBitSwitch_GivesTheDataBack()
        {
            var data = RandomBytes(3000);

            // Decodes a stream written by the independent encoder above, so the decoder is checked
            // against data it did not produce.
            Assert.Equal(data, PdfFilters.Decode(SpecLzwEncode(data), new[] { "/LZWDecode" }));
        }

        [Fact]
        public void LzwEncode_StreamPastTheTenBitSwitch_IsReadByQpdf()
        {
            var data = RandomBytes(3000);
            using var doc = QPdfDoc.CreateEmpty();
            var stream = doc.CreateStream(new byte[0]);

            // The raw data is replaced with PdfFilters' LZW output and declared /LZWDecode, so
            // GetData must decode it back to the original bytes.
            stream.ReplaceRawData(PdfFilters.Encode(data, new[] { "/LZWDecode" }), "/LZWDecode");

            Assert.Equal(data, stream.GetData());
        }
    }
}
