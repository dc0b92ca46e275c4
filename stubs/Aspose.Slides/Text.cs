// Stand-in for Aspose.Slides (package not served): text-frame body properties, shape adjustments and
// effects, and pictures with their image transforms, as views over a:bodyPr, a:avLst, a:effectLst and
// a:blip (DocumentFormat.OpenXml). The stand-in has no renderer or image codec: images are the bytes
// stored in the package.
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using A = DocumentFormat.OpenXml.Drawing;

namespace Aspose.Slides
{
    public enum ImageFormat { Bmp, Emf, Exif, Gif, Icon, Jpeg, MemoryBmp, Png, Tiff, Wmf }

    public interface ITextFrameFormat
    {
        TextAutofitType AutofitType { get; set; }
        double MarginTop { get; set; }
        double MarginBottom { get; set; }
        void CopyProperties(ITextFrameFormat target);
    }

    /// <summary>a:bodyPr of a text body; insets are points (default 3.6pt top and bottom).</summary>
    internal sealed class TextFrameFormat(OpenXmlCompositeElement body) : ITextFrameFormat
    {
        private A.BodyProperties Props => body.GetFirstChild<A.BodyProperties>() ?? body.PrependChild(new A.BodyProperties());

        public TextAutofitType AutofitType
        {
            get => Props.ChildElements.FirstOrDefault(c => c is A.NoAutoFit or A.NormalAutoFit or A.ShapeAutoFit) switch
            {
                A.NoAutoFit => TextAutofitType.None,
                A.NormalAutoFit => TextAutofitType.Normal,
                A.ShapeAutoFit => TextAutofitType.Shape,
                _ => TextAutofitType.NotDefined
            };
            set
            {
                var props = Props;
                props.ChildElements.FirstOrDefault(c => c is A.NoAutoFit or A.NormalAutoFit or A.ShapeAutoFit)?.Remove();
                OpenXmlElement fit = value switch
                {
                    TextAutofitType.None => new A.NoAutoFit(),
                    TextAutofitType.Normal => new A.NormalAutoFit(),
                    TextAutofitType.Shape => new A.ShapeAutoFit(),
                    _ => null
                };
                if (fit is null) return;
                if (props.GetFirstChild<A.PresetTextWarp>() is { } warp) warp.InsertAfterSelf(fit);
                else props.PrependChild(fit);
            }
        }

        public double MarginTop
        {
            get => (Props.TopInset?.Value ?? 45720) / Package.EmuPerPoint;
            set => Props.TopInset = (int)Math.Round(value * Package.EmuPerPoint);
        }

        public double MarginBottom
        {
            get => (Props.BottomInset?.Value ?? 45720) / Package.EmuPerPoint;
            set => Props.BottomInset = (int)Math.Round(value * Package.EmuPerPoint);
        }

        public void CopyProperties(ITextFrameFormat target)
        {
            var other = ((TextFrameFormat)target).Props;
            other.InsertAfterSelf((A.BodyProperties)Props.CloneNode(true));
            other.Remove();
        }
    }

    public interface IAdjustValue
    {
        long RawValue { get; set; }
        float AngleValue { get; set; }
    }

    public interface IAdjustValueCollection
    {
        int Count { get; }
        IAdjustValue this[int index] { get; }
    }

    /// <summary>The a:gd guides of the shape's preset geometry (fmla="val N"); angles are 60000ths of a degree.</summary>
    internal sealed class AdjustValueCollection(OpenXmlCompositeElement shapeProperties) : IAdjustValueCollection
    {
        private List<A.ShapeGuide> Guides =>
            shapeProperties?.GetFirstChild<A.PresetGeometry>()?.AdjustValueList?.Elements<A.ShapeGuide>().ToList() ?? new List<A.ShapeGuide>();

        /// <summary>
        /// The count covers only the guides written in a:avLst. A preset shape whose adjustments
        /// are left at their defaults therefore has Count 0 here, and indexing it throws.
        /// Aspose.Slides instead exposes the preset's default adjustments.
        /// </summary>
        public int Count => Guides.Count;
        public IAdjustValue this[int index] => new AdjustValue(Guides[index]);

        private sealed class AdjustValue(A.ShapeGuide guide) : IAdjustValue
        {
            public long RawValue
            {
                get => guide.Formula?.Value is { } f && f.StartsWith("val ") ? long.Parse(f.Substring(4)) : 0;
                set => guide.Formula = "val " + value;
            }

            public float AngleValue
            {
                get => RawValue / 60000f;
                set => RawValue = (long)Math.Round(value * 60000);
            }
        }
    }

    public interface IEffectFormat
    {
        void CopyProperties(IEffectFormat target);
    }

    /// <summary>The a:effectLst / a:effectDag of a shape's properties.</summary>
    internal sealed class EffectFormat(OpenXmlCompositeElement shapeProperties) : IEffectFormat
    {
        internal OpenXmlCompositeElement Properties => shapeProperties;
        internal OpenXmlElement Effects => shapeProperties?.ChildElements.FirstOrDefault(c => c is A.EffectList or A.EffectDag);

        public void CopyProperties(IEffectFormat target)
        {
            var to = (EffectFormat)target;
            to.Effects?.Remove();
            if (Effects is null || to.Properties is null) return;
            var copy = Effects.CloneNode(true);
            var after = to.Properties.ChildElements.FirstOrDefault(c => c is A.Scene3DType or A.Shape3DType or A.ExtensionList);
            if (after is null) to.Properties.AppendChild(copy);
            else after.InsertBeforeSelf(copy);
        }
    }

    public interface IImage : IDisposable
    {
        int Width { get; }
        int Height { get; }
        void Save(Stream stream, ImageFormat format);
    }

    /// <summary>
    /// Image bytes as stored in the package. Without an image codec the stand-in writes them unchanged
    /// whatever format is asked for; a rendered shape image (no renderer) has no bytes and cannot be saved.
    /// </summary>
    internal sealed class Image : IImage
    {
        private readonly byte[] _data;

        internal Image(int width, int height)
        {
            Width = width;
            Height = height;
        }

        internal Image(byte[] data) => _data = data;

        /// <summary>
        /// An image made by the byte constructor keeps Width and Height at 0, whereas Aspose.Slides
        /// reports the picture's real pixel size.
        /// </summary>
        public int Width { get; }
        public int Height { get; }

        public void Save(Stream stream, ImageFormat format)
        {
            if (_data is null) throw new PptxException("The stand-in cannot render shapes to images.");
            stream.Write(_data, 0, _data.Length);
        }

        public void Dispose()
        {
        }
    }

    public interface IPPImage
    {
        IImage Image { get; }
    }

    public interface IImageTransformOperationCollection
    {
        /// <summary>
        /// Both methods here return nothing, whereas Aspose.Slides returns the transform operation
        /// it has just added, so that the caller can change or remove it later.
        /// </summary>
        void AddGrayScaleEffect();
        void AddAlphaModulateFixedEffect(float amount);
    }

    public interface ISlidesPicture
    {
        IPPImage Image { get; }
        IImageTransformOperationCollection ImageTransform { get; }
    }

    internal sealed partial class PictureFillFormat : ISlidesPicture, IPPImage, IImageTransformOperationCollection
    {
        private A.Blip Blip => Fill()?.GetFirstChild<A.Blip>();

        public ISlidesPicture Picture => Blip is null ? null : this;
        public IPPImage Image => this;

        IImage IPPImage.Image
        {
            get
            {
                var blip = Blip;
                var part = blip?.Ancestors<OpenXmlPartRootElement>().FirstOrDefault()?.OpenXmlPart;
                if (blip?.Embed?.Value is not { } id || part is null || !part.TryGetPartById(id, out var image)) return null;
                using var stream = image.GetStream();
                using var ms = new MemoryStream();
                stream.CopyTo(ms);
                return new Image(ms.ToArray());
            }
        }

        public IImageTransformOperationCollection ImageTransform => this;

        public void AddGrayScaleEffect() => Blip.AppendChild(new A.Grayscale());

        /// <summary>Amount in percent (50 = half opaque).</summary>
        public void AddAlphaModulateFixedEffect(float amount) =>
            Blip.AppendChild(new A.AlphaModulationFixed { Amount = (int)Math.Round(amount * 1000) });
    }
}
