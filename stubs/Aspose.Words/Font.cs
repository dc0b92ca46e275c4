// Stand-in for Aspose.Words (package not served): character formatting over a w:rPr element.
using System.Drawing;
using DocumentFormat.OpenXml;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words
{
    public class Font
    {
        private readonly Func<OpenXmlCompositeElement> getOrCreate;
        private readonly Func<OpenXmlCompositeElement?> get;

        internal Font(Func<OpenXmlCompositeElement> getOrCreate, Func<OpenXmlCompositeElement?> get)
        {
            this.getOrCreate = getOrCreate;
            this.get = get;
        }

        public string Name
        {
            get
            {
                var fonts = this.get()?.GetFirstChild<W.RunFonts>();
                // Only the direct w:rFonts of this element is read, so with no font set this stub
                // gives an empty string, unlike Aspose.Words, which gives the name resolved from
                // styles and document defaults.
                return fonts?.Ascii?.Value ?? fonts?.HighAnsi?.Value ?? string.Empty;
            }
            set => this.Set(new W.RunFonts { Ascii = value, HighAnsi = value, ComplexScript = value, EastAsia = value });
        }

        public bool Superscript
        {
            get => this.get()?.GetFirstChild<W.VerticalTextAlignment>()?.Val?.Value == W.VerticalPositionValues.Superscript;
            set => this.Set(value ? new W.VerticalTextAlignment { Val = W.VerticalPositionValues.Superscript } : null, typeof(W.VerticalTextAlignment));
        }

        public bool Subscript
        {
            get => this.get()?.GetFirstChild<W.VerticalTextAlignment>()?.Val?.Value == W.VerticalPositionValues.Subscript;
            set => this.Set(value ? new W.VerticalTextAlignment { Val = W.VerticalPositionValues.Subscript } : null, typeof(W.VerticalTextAlignment));
        }

        public bool Hidden
        {
            get
            {
                var vanish = this.get()?.GetFirstChild<W.Vanish>();
                return vanish != null && (vanish.Val == null || vanish.Val.Value);
            }
            set => this.Set(value ? new W.Vanish() : null, typeof(W.Vanish));
        }

        public bool Bold
        {
            get
            {
                var bold = this.get()?.GetFirstChild<W.Bold>();
                return bold != null && (bold.Val == null || bold.Val.Value);
            }
            set => this.Set(value ? new W.Bold() : null, typeof(W.Bold));
        }

        public bool Italic
        {
            get
            {
                var italic = this.get()?.GetFirstChild<W.Italic>();
                return italic != null && (italic.Val == null || italic.Val.Value);
            }
            set => this.Set(value ? new W.Italic() : null, typeof(W.Italic));
        }

        /// <summary>Color.Empty means automatic colour: the w:color element is removed.</summary>
        public Color Color
        {
            get
            {
                string? hex = this.get()?.GetFirstChild<W.Color>()?.Val?.Value;
                if (hex == null || hex == "auto" || hex.Length != 6) return Color.Empty;
                return Color.FromArgb(Convert.ToInt32(hex, 16) | unchecked((int)0xFF000000));
            }
            set => this.Set(value.IsEmpty ? null : new W.Color { Val = $"{value.R:X2}{value.G:X2}{value.B:X2}" }, typeof(W.Color));
        }

        private void Set(OpenXmlElement element) => this.Set(element, element.GetType());

        /// <summary>Replaces the child of that type, keeping the schema order of w:rPr.</summary>
        private void Set(OpenXmlElement? element, Type type)
        {
            if (element == null)
            {
                var existing = this.get();
                foreach (var e in existing?.ChildElements.Where(c => c.GetType() == type).ToList() ?? new List<OpenXmlElement>()) e.Remove();
                return;
            }

            var props = this.getOrCreate();
            foreach (var e in props.ChildElements.Where(c => c.GetType() == type).ToList()) e.Remove();
            props.AddChild(element, throwOnError: false);
            if (element.Parent == null) props.AppendChild(element);
        }
    }
}
