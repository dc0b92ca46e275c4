/*
 * Builds tiny one-slide presentations with the Open XML SDK, loads them in Aspose.Slides, records
 * text and move events in an EventRegistry by hand, and checks the JSON change list that
 * ChangeList.Build writes. Every test goes through Build, which flushes the registry and then
 * parses the written file, so the assertions read documentTokens, operations and notes from real
 * output. The temporary directory belongs to the test instance and is removed with its contents on
 * Dispose.
 */
using Aspose.Slides;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Lornetec.Docx.Common.Settings;
using Lornetec.Pptx.ChangeList;
using Lornetec.Pptx.ChangeList.Events;
using FilePath = Lornetec.Utilities.NetStandard.Files.FilePath;
using Newtonsoft.Json.Linq;
using Xunit;
using A = DocumentFormat.OpenXml.Drawing;
using P = DocumentFormat.OpenXml.Presentation;

namespace Lornetec.Formats.Tests
{
    public class PptxChangeListTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a fresh instance for each test, so every test gets its own directory and
        /// its own changes.json.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory("pptx-changelist-").FullName;

        public void Dispose() => Directory.Delete(_dir, true);

        /// <summary>One slide; each shape is (name, x, y, width, height in points, runs of its one paragraph).</summary>
        internal static MemoryStream MakePptx(params (string Name, int X, int Y, int W, int H, string[] Runs)[] shapes)
        {
            // Disposing the package at the end of the using block writes it into this stream,
            // which has to stay open for the rewind and the load that follow.
            var stream = new MemoryStream();
            using (var doc = PresentationDocument.Create(stream, PresentationDocumentType.Presentation))
            {
                var presentationPart = doc.AddPresentationPart();
                var slidePart = presentationPart.AddNewPart<SlidePart>();
                // The shape tree's own group properties take id 1, so the shapes below are
                // numbered from 2 upward in the order given.
                var tree = new P.ShapeTree(
                    new P.NonVisualGroupShapeProperties(
                        new P.NonVisualDrawingProperties { Id = 1U, Name = "" },
                        new P.NonVisualGroupShapeDrawingProperties(),
                        new P.ApplicationNonVisualDrawingProperties()),
                    new P.GroupShapeProperties());
                uint id = 2;
                foreach (var (name, x, y, w, h, runs) in shapes)
                {
                    var paragraph = new A.Paragraph();
                    foreach (var run in runs)
                    {
                        // FontSize is in hundredths of a point, so 1800 is 18 pt; the region check
                        // in the first test depends on this size.
                        paragraph.AppendChild(new A.Run(new A.RunProperties { Language = "en-US", FontSize = 1800 }, new A.Text(run)));
                    }

                    // Points become EMUs at 12700 per point: x = 72 gives an offset of 914400 EMU,
                    // one inch.
                    tree.AppendChild(new P.Shape(
                        new P.NonVisualShapeProperties(
                            new P.NonVisualDrawingProperties { Id = id++, Name = name },
                            new P.NonVisualShapeDrawingProperties(),
                            new P.ApplicationNonVisualDrawingProperties()),
                        new P.ShapeProperties(new A.Transform2D(
                            new A.Offset { X = x * 12700L, Y = y * 12700L },
                            new A.Extents { Cx = w * 12700L, Cy = h * 12700L })),
                        new P.TextBody(new A.BodyProperties(), new A.ListStyle(), paragraph)));
                }

                slidePart.Slide = new P.Slide(new P.CommonSlideData(tree));
                // Slide ids must be at least 256; the slide size of 9144000 by 6858000 EMU is 720
                // by 540 points.
                presentationPart.Presentation = new P.Presentation(
                    new P.SlideIdList(new P.SlideId { Id = 256U, RelationshipId = presentationPart.GetIdOfPart(slidePart) }),
                    new P.SlideSize { Cx = 9144000, Cy = 6858000 });
            }

            stream.Position = 0;
            return stream;
        }

        private static Presentation Open(MemoryStream pptx) => new(pptx, new LoadOptions());

        private JObject Build(EventRegistry registry)
        {
            registry.Flush();
            var path = Path.Combine(_dir, "changes.json");
            Lornetec.Pptx.ChangeList.ChangeList.Build(registry, new FilePath(path));
            return JObject.Parse(File.ReadAllText(path));
        }

        [Fact]
        public void InsertedText_IsWrittenAsATokenWithItsTextAndRegion()
        {
            using var presentation = Open(MakePptx(("Title", 72, 36, 400, 60, ["Hello ", "world"])));
            var slide = presentation.Slides[0];
            var shape = (IAutoShape)slide.Shapes[0];
            var registry = new EventRegistry(new RedlineSettings());
            // The text registry is reached through the slide's id, and StartParagraph opens the
            // paragraph that the events below are added to.
            var text = registry.GetSlideEventRegistry(SlideId.From(slide)).StartParagraph();

            var anchor = Anchor.From(shape.TextFrame);
            var inserted = shape.TextFrame.Paragraphs[0].Portions[1];
            text.Add(new SlideEvent.TextChange(new PortionRef(anchor, inserted), EditEvent.Revision.Insert));
            // Unchanged runs carry no event of their own.
            text.Add(new SlideEvent.TextChange(new PortionRef(anchor, shape.TextFrame.Paragraphs[0].Portions[0]), EditEvent.Revision.Match));

            var json = Build(registry);

            // Only the inserted run yields a token, and its operation points back to that token by
            // tokenId.
            var token = Assert.Single((JArray)json["documentTokens"]!);
            Assert.Equal("world", (string)token["token"]!["text"]!);
            var operation = Assert.Single((JArray)json["operations"]!);
            Assert.Equal((string)token["token"]!["tokenId"]!, (string)operation["tokenId"]!);
            Assert.Equal("insertion", (string)operation["type"]!);
            // The run is placed on the slide: inside the shape, after the unchanged "Hello " run.
            var rectangle = token["regions"]![0]!["rectangles"]![0]!;
            Assert.Equal(0, (int)token["regions"]![0]!["pageIndex"]!);
            // Left must clear the shape's left edge of 72 plus six characters of "Hello " at 9 pt
            // or more each, 72 + 54 = 126, and stay before the right edge 72 + 400 = 472; top must
            // stay within the shape's 36 to 96.
            Assert.InRange((double)rectangle["left"]!, 72 + 6 * 9, 472);
            Assert.InRange((double)rectangle["top"]!, 36, 96);
            Assert.NotNull(json["inlineMarkupScheme"]);
        }

        [Fact]
        public void MovedShape_GivesAMovePairSharingOneMoveName()
        {
            // The same named box sits at (100, 50) points before and at (300, 80) after, with its
            // text unchanged.
            using var before = Open(MakePptx(("Box", 100, 50, 100, 40, ["Moved"])));
            using var after = Open(MakePptx(("Box", 300, 80, 100, 40, ["Moved"])));
            var registry = new EventRegistry(new RedlineSettings());
            var slideRegistry = registry.GetSlideEventRegistry(SlideId.From(after.Slides[0]));

            // One move gives one operation and one token per side, and both operations share the
            // move name mov0.
            slideRegistry.AddMove(before.Slides[0].Shapes[0], after.Slides[0].Shapes[0]);

            var json = Build(registry);

            var operations = ((JArray)json["operations"]!).ToList();
            Assert.Equal(2, operations.Count);
            Assert.All(operations, o => Assert.Equal("mov0", (string)o["moveName"]!));
            Assert.All(operations, o => Assert.Equal("mov0", (string)o["subOperations"]![0]!["moveName"]!));
            Assert.Equal(2, ((JArray)json["documentTokens"]!).Count);
        }

        [Fact]
        public void SpeakerNoteText_IsCollectedPerParagraph()
        {
            using var presentation = Open(MakePptx(("Body", 10, 10, 300, 100, ["old ", "new"])));
            var slide = presentation.Slides[0];
            var shape = (IAutoShape)slide.Shapes[0];
            var portions = shape.TextFrame.Paragraphs[0].Portions;
            var anchor = Anchor.From(shape.TextFrame);
            var registry = new EventRegistry(new RedlineSettings());

            // Note events go through the slide's note registry rather than its text registry, and
            // come out under notes in the JSON.
            var notes = registry.GetSlideEventRegistry(SlideId.From(slide)).GetNoteRegistry().StartParagraph();
            notes.Add(new SlideEvent.TextChange(new PortionRef(anchor, portions[0]), EditEvent.Revision.Delete));
            notes.Add(new SlideEvent.TextChange(new PortionRef(anchor, portions[1]), EditEvent.Revision.Insert));

            var json = Build(registry);

            var note = Assert.Single((JArray)json["notes"]!);
            Assert.Equal(0, (int)note["pageIndex"]!);
            // Two text operations and the paragraph marker's.
            Assert.Equal(3, ((JArray)note["operations"]!).Count);
            var texts = ((JArray)json["documentTokens"]!).Select(t => (string?)t["token"]!["text"]).ToList();
            // The paragraph marker's token has no text, so it reads as null after the two runs, in
            // the order the events were added.
            Assert.Equal(new[] { "old ", "new", null }, texts);
        }

        [Fact]
        public void DisabledRegistry_WritesNoChangeList()
        {
            // With the no-op registry Build returns null rather than a path to a written change
            // list.
            Assert.Null(Lornetec.Pptx.ChangeList.ChangeList.Build(null!, NoOpEventRegistry.Instance));
        }
    }
}
