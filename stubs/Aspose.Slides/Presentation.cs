// Stand-in for Aspose.Slides (package not served): presentation loading, saving, slide collections,
// licence and options. Each Presentation edits a PresentationML package in memory through the
// DocumentFormat.OpenXml SDK; PDF output and non-PPTX input go through LibreOffice headless.
using System.Collections;
using System.Drawing;
using Aspose.Slides.Export;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using P = DocumentFormat.OpenXml.Presentation;

namespace Aspose.Slides
{
    public class PptxException : Exception
    {
        public PptxException(string message) : base(message) { }
    }

    public class InvalidPasswordException : PptxException
    {
        public InvalidPasswordException(string message) : base(message) { }
    }

    /// <summary>
    /// The stand-in has no licence key format of its own: it accepts a readable, non-empty licence
    /// stream and refuses a missing or empty one, so a missing licence never passes.
    /// </summary>
    public class License
    {
        public void SetLicense(Stream stream)
        {
            if (stream is null) throw new ArgumentNullException(nameof(stream));
            if (!stream.CanRead || (stream.CanSeek && stream.Length - stream.Position <= 0))
            {
                throw new InvalidOperationException("The license is invalid.");
            }
        }
    }

    public enum ResourceLoadingAction { Default, Skip, UserProvided }

    public interface IResourceLoadingArgs
    {
        string OriginalUri { get; }
        string Uri { get; }
    }

    public interface IResourceLoadingCallback
    {
        ResourceLoadingAction ResourceLoading(IResourceLoadingArgs args);
    }

    public interface IProgressCallback
    {
        void Reporting(double progressValue);
    }

    /// <summary>Linked (external) resources are not fetched by the stand-in, so the callback is kept but never asked.</summary>
    public class LoadOptions
    {
        public string Password { get; set; }
        public IResourceLoadingCallback ResourceLoadingCallback { get; set; }
    }

    public interface IPresentationInfo
    {
        bool IsEncrypted { get; }
    }

    public sealed class PresentationFactory
    {
        public static PresentationFactory Instance { get; } = new();

        public IPresentationInfo GetPresentationInfo(string file)
        {
            using var stream = File.OpenRead(file);
            return new Info(Package.IsEncrypted(stream));
        }

        private sealed record Info(bool IsEncrypted) : IPresentationInfo;
    }

    public enum SlideSizeScaleType { DoNotScale, EnsureFit, Maximize }

    public interface ISlideSize
    {
        SizeF Size { get; }
        void SetSize(float width, float height, SlideSizeScaleType scaleType);
    }

    public interface IProtectionManager
    {
        bool IsEncrypted { get; }
        void RemoveEncryption();
    }

    public interface IPresentation
    {
        ISlideCollection Slides { get; }
        ISlideSize SlideSize { get; }
        int FirstSlideNumber { get; }
    }

    internal static class Package
    {
        public static bool IsEncrypted(Stream stream)
        {
            var start = stream.Position;
            var head = new byte[Math.Min(1 << 20, stream.Length - start)];
            var read = stream.Read(head, 0, head.Length);
            stream.Position = start;
            return read >= 8 && head[0] == 0xD0 && head[1] == 0xCF && head[2] == 0x11 && head[3] == 0xE0
                && System.Text.Encoding.Unicode.GetString(head, 0, read).Contains("EncryptedPackage");
        }

        public static bool IsZip(Stream stream)
        {
            var start = stream.Position;
            var a = stream.ReadByte();
            var b = stream.ReadByte();
            stream.Position = start;
            return a == 0x50 && b == 0x4B;
        }

        public const double EmuPerPoint = 12700d;
        public const string RelationshipsNamespace = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
    }

    public class Presentation : IPresentation, IDisposable
    {
        private MemoryStream _buffer;
        internal PresentationDocument Document;
        private readonly SlideCollection _slides;
        private readonly MasterSlideCollection _masters;

        /// <summary>
        /// A new presentation holds no package and no slides until slides or masters are cloned
        /// into it; the first clone takes over the source's masters, layouts and theme.
        /// </summary>
        public Presentation() : this(new LoadOptions()) { }

        /// <summary>
        /// Unlike Aspose.Slides, whose parameterless construction gives a presentation with one
        /// blank slide, this stub opens no package here, so Slides, Masters and CommentAuthors stay
        /// empty until a clone is added.
        /// </summary>
        public Presentation(LoadOptions options)
        {
            _slides = new SlideCollection(this);
            _masters = new MasterSlideCollection(this);
            LoadOptions = options;
        }

        public Presentation(string file) : this(file, new LoadOptions()) { }

        public Presentation(string file, LoadOptions options) : this(options)
        {
            using var stream = File.OpenRead(file);
            Load(stream, options, Path.GetExtension(file).TrimStart('.'));
        }

        public Presentation(Stream stream, LoadOptions options) : this(options)
        {
            Load(stream, options, "pptx");
        }

        internal LoadOptions LoadOptions { get; }

        private void Load(Stream stream, LoadOptions options, string extension)
        {
            // Aspose.Slides opens an encrypted file when LoadOptions.Password is right, but this
            // stub refuses every encrypted package, with or without a password; only the message
            // differs.
            if (Package.IsEncrypted(stream))
            {
                throw new InvalidPasswordException(string.IsNullOrEmpty(options?.Password)
                    ? "Presentation is encrypted; a password is needed."
                    : "Invalid password: encrypted presentations cannot be opened by this build.");
            }

            var buffer = new MemoryStream();
            if (Package.IsZip(stream))
            {
                stream.CopyTo(buffer);
            }
            else
            {
                using var converted = Office.ConvertStream(stream, extension.Length == 0 ? "ppt" : extension, "pptx");
                converted.CopyTo(buffer);
            }

            Adopt(buffer);
        }

        private void Adopt(MemoryStream buffer)
        {
            buffer.Position = 0;
            _buffer = buffer;
            Document = PresentationDocument.Open(buffer, true);
        }

        internal PresentationPart Part => Document.PresentationPart!;

        /// <summary>Takes a copy of the source package with every slide removed.</summary>
        internal void AdoptEmptyCopyOf(Presentation source)
        {
            var copy = new MemoryStream();
            source.Document.Clone(copy).Dispose();
            Adopt(copy);
            foreach (var slide in _slides.ToList())
            {
                _slides.Remove(slide);
            }
        }

        public ISlideCollection Slides => _slides;
        public ICommentAuthorCollection CommentAuthors => new CommentAuthorCollection(this);
        public IMasterSlideCollection Masters => _masters;
        public ISlideSize SlideSize => new SlideSizeView(this);
        public IProtectionManager ProtectionManager { get; } = new Protection();

        public int FirstSlideNumber => Document is null ? 1 : Part.Presentation.FirstSlideNum?.Value ?? 1;

        public void Save(string fname, SaveFormat format) => Save(fname, format, null);

        public void Save(string fname, SaveFormat format, ISaveOptions options)
        {
            using var stream = File.Create(fname);
            Save(stream, format, options);
        }

        public void Save(Stream stream, SaveFormat format) => Save(stream, format, null);

        public void Save(Stream stream, SaveFormat format, ISaveOptions options)
        {
            // Aspose.Slides can save a freshly made presentation, but here one that has had
            // nothing cloned into it has no package and cannot be saved.
            if (Document is null) throw new PptxException("A presentation without slides or masters cannot be saved by this build.");
            options?.ProgressCallback?.Reporting(0);
            using var pptx = new MemoryStream();
            Document.Clone(pptx).Dispose();
            pptx.Position = 0;
            if (format == SaveFormat.Pptx)
            {
                pptx.CopyTo(stream);
            }
            else
            {
                using var converted = Office.ConvertStream(pptx, "pptx", format switch
                {
                    SaveFormat.Pdf => "pdf",
                    SaveFormat.Ppt => "ppt",
                    SaveFormat.Odp => "odp",
                    _ => "pptx"
                });
                options?.ProgressCallback?.Reporting(50);
                converted.CopyTo(stream);
            }

            options?.ProgressCallback?.Reporting(100);
        }

        public void Dispose()
        {
            Document?.Dispose();
            _buffer?.Dispose();
        }

        private sealed class SlideSizeView(Presentation presentation) : ISlideSize
        {
            public SizeF Size
            {
                get
                {
                    var size = presentation.Document is null ? null : presentation.Part.Presentation.SlideSize;
                    return size is null
                        ? new SizeF(720, 540)
                        : new SizeF((float)(size.Cx!.Value / Package.EmuPerPoint), (float)(size.Cy!.Value / Package.EmuPerPoint));
                }
            }

            /// <summary>Sets the slide size only; with DoNotScale no shape is moved or resized.</summary>
            public void SetSize(float width, float height, SlideSizeScaleType scaleType)
            {
                // scaleType is ignored, so EnsureFit and Maximize, which in Aspose.Slides rescale
                // the shapes to the new size, leave every shape as it is here, just as DoNotScale
                // does.
                if (presentation.Document is null) return;
                var root = presentation.Part.Presentation;
                root.SlideSize ??= new P.SlideSize();
                root.SlideSize.Cx = (int)Math.Round(width * Package.EmuPerPoint);
                root.SlideSize.Cy = (int)Math.Round(height * Package.EmuPerPoint);
            }
        }

        /// <summary>The stand-in never keeps an encrypted package, so there is nothing to remove.</summary>
        private sealed class Protection : IProtectionManager
        {
            public bool IsEncrypted => false;
            public void RemoveEncryption() { }
        }
    }

    public interface IMasterSlide
    {
        string Name { get; }
    }

    public interface ILayoutSlide
    {
        IMasterSlide MasterSlide { get; }
        string Name { get; }
    }

    internal sealed class MasterSlide(SlideMasterPart part) : IMasterSlide
    {
        internal SlideMasterPart Part { get; } = part;
        public string Name => Part.SlideMaster.CommonSlideData?.Name?.Value ?? string.Empty;
        public override bool Equals(object obj) => obj is MasterSlide m && m.Part.Uri == Part.Uri && ReferenceEquals(m.Part.OpenXmlPackage, Part.OpenXmlPackage);
        public override int GetHashCode() => Part.Uri.GetHashCode();
    }

    internal sealed class LayoutSlide(SlideLayoutPart part) : ILayoutSlide
    {
        internal SlideLayoutPart Part { get; } = part;
        public IMasterSlide MasterSlide => new MasterSlide(Part.SlideMasterPart!);
        public string Name => Part.SlideLayout.CommonSlideData?.Name?.Value ?? string.Empty;
    }

    public interface IMasterSlideCollection : IEnumerable<IMasterSlide>
    {
        int Count { get; }
        IMasterSlide AddClone(IMasterSlide sourceMaster);
    }

    internal sealed class MasterSlideCollection(Presentation presentation) : IMasterSlideCollection
    {
        public int Count => Items().Count();

        private IEnumerable<IMasterSlide> Items() =>
            presentation.Document is null ? [] : presentation.Part.SlideMasterParts.Select(p => (IMasterSlide)new MasterSlide(p));

        /// <summary>
        /// An empty presentation takes over the source's masters; otherwise the master with the same
        /// part name is returned (masters from another template are not merged by the stand-in).
        /// </summary>
        public IMasterSlide AddClone(IMasterSlide sourceMaster)
        {
            var source = (MasterSlide)sourceMaster;
            if (presentation.Document is null)
            {
                presentation.AdoptEmptyCopyOf(Slide.OwnerOf(source.Part));
            }

            return presentation.Part.SlideMasterParts
                       .Where(p => p.Uri == source.Part.Uri).Select(p => (IMasterSlide)new MasterSlide(p)).FirstOrDefault()
                   ?? throw new PptxException("Masters from another template cannot be merged by this build.");
        }

        public IEnumerator<IMasterSlide> GetEnumerator() => Items().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface ISlideCollection : IEnumerable<ISlide>
    {
        int Count { get; }
        ISlide this[int index] { get; }
        void RemoveAt(int index);
        void Remove(ISlide slide);
        ISlide AddClone(ISlide sourceSlide);
        ISlide InsertClone(int index, ISlide sourceSlide);
    }

    internal sealed class SlideCollection(Presentation presentation) : ISlideCollection
    {
        private IEnumerable<P.SlideId> Ids() =>
            presentation.Document is null
                ? []
                : presentation.Part.Presentation.SlideIdList?.Elements<P.SlideId>() ?? [];

        public int Count => Ids().Count();

        public ISlide this[int index]
        {
            get
            {
                var id = Ids().ElementAt(index);
                return new Slide(presentation, (SlidePart)presentation.Part.GetPartById(id.RelationshipId!), id);
            }
        }

        public void RemoveAt(int index) => Remove(this[index]);

        public void Remove(ISlide slide)
        {
            var s = (Slide)slide;
            s.Id.Remove();
            presentation.Part.DeletePart(s.Part);
        }

        /// <summary>
        /// Copies the slide's XML and links it to the layout of the same name in this package;
        /// its pictures and charts are copied along.
        /// </summary>
        public ISlide AddClone(ISlide sourceSlide)
        {
            var source = (Slide)sourceSlide;
            if (presentation.Document is null)
            {
                presentation.AdoptEmptyCopyOf(source.Owner);
            }

            var part = presentation.Part;
            var target = part.AddNewPart<SlidePart>();
            using (var data = source.Part.GetStream())
            {
                target.FeedData(data);
            }

            foreach (var pair in source.Part.Parts)
            {
                switch (pair.OpenXmlPart)
                {
                    case SlideLayoutPart layout:
                        var match = part.SlideMasterParts.SelectMany(m => m.SlideLayoutParts).FirstOrDefault(l => l.Uri == layout.Uri)
                                    ?? part.SlideMasterParts.SelectMany(m => m.SlideLayoutParts).First();
                        target.AddPart(match, pair.RelationshipId);
                        break;
                    case ImagePart image:
                        var imageCopy = target.AddImagePart(image.ContentType, pair.RelationshipId);
                        using (var data = image.GetStream()) imageCopy.FeedData(data);
                        break;
                    case ChartPart chart:
                        var chartCopy = target.AddNewPart<ChartPart>(pair.RelationshipId);
                        using (var data = chart.GetStream()) chartCopy.FeedData(data);
                        break;
                }
            }

            foreach (var link in source.Part.HyperlinkRelationships)
            {
                target.AddHyperlinkRelationship(link.Uri, link.IsExternal, link.Id);
            }

            foreach (var link in source.Part.ExternalRelationships)
            {
                target.AddExternalRelationship(link.RelationshipType, link.Uri, link.Id);
            }

            var list = part.Presentation.SlideIdList ??= new P.SlideIdList();
            var next = Math.Max(256u, list.Elements<P.SlideId>().Select(i => i.Id!.Value).DefaultIfEmpty(255u).Max() + 1);
            var id = new P.SlideId { Id = next, RelationshipId = part.GetIdOfPart(target) };
            list.AppendChild(id);
            return new Slide(presentation, target, id);
        }

        /// <summary>A clone (as <see cref="AddClone"/>) moved to position <paramref name="index"/>.</summary>
        public ISlide InsertClone(int index, ISlide sourceSlide)
        {
            var slide = (Slide)AddClone(sourceSlide);
            var ids = Ids().ToList();
            if (index < ids.Count - 1)
            {
                slide.Id.Remove();
                ids[index].InsertBeforeSelf(slide.Id);
            }

            return slide;
        }

        public IEnumerator<ISlide> GetEnumerator() => Enumerable.Range(0, Count).Select(i => this[i]).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Aspose.Slides.Export
{
    public enum SaveFormat { Pptx, Pdf, Ppt, Odp }

    public interface ISaveOptions
    {
        IProgressCallback ProgressCallback { get; set; }
    }

    /// <summary>LibreOffice exports every slide, so hidden slides are always included.</summary>
    public class PdfOptions : ISaveOptions
    {
        public bool ShowHiddenSlides { get; set; }
        public IProgressCallback ProgressCallback { get; set; }
    }

    public class PptxOptions : ISaveOptions
    {
        public IProgressCallback ProgressCallback { get; set; }

        /// <summary>The stand-in cannot render, so the package's thumbnail is kept as it is either way.</summary>
        public bool RefreshThumbnail { get; set; } = true;
    }
}
