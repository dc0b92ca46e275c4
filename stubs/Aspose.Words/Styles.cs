// Stand-in for Aspose.Words (package not served): styles read from (and edited in) styles.xml.
using System.Collections;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words
{
    public enum StyleType
    {
        Paragraph,
        Character,
        Table,
        List,
    }

    public class StyleCollection : IEnumerable<Style>
    {
        private readonly Document doc;

        internal StyleCollection(Document doc)
        {
            this.doc = doc;
        }

        public int Count => this.Items().Count();

        /// <summary>
        /// Only the first name is compared, so a style asked for by an alias or by a missing
        /// built-in name gives null here; Aspose also matches aliases and creates a built-in style
        /// asked for by its English name.
        /// </summary>
        public Style? this[string name] => this.Items().FirstOrDefault(s => s.Name == name);

        private IEnumerable<Style> Items() =>
            this.doc.Package.MainDocumentPart?.StyleDefinitionsPart?.Styles?.Elements<W.Style>().Select(s => new Style(s))
            ?? Enumerable.Empty<Style>();

        public IEnumerator<Style> GetEnumerator() => this.Items().ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }

    public class Style
    {
        private readonly W.Style element;

        internal Style(W.Style element)
        {
            this.element = element;
        }

        private string[] Names => (this.element.StyleName?.Val?.Value ?? this.element.StyleId?.Value ?? string.Empty)
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        /// <summary>The first of the comma-separated names in w:name.</summary>
        public string Name => this.Names.FirstOrDefault() ?? string.Empty;

        /// <summary>The other comma-separated names in w:name.</summary>
        public string[] Aliases => this.Names.Skip(1).ToArray();

        public string StyleIdentifier => this.element.StyleId?.Value ?? string.Empty;

        public StyleType Type
        {
            get
            {
                var type = this.element.Type?.Value;
                if (type == W.StyleValues.Character) return StyleType.Character;
                if (type == W.StyleValues.Table) return StyleType.Table;
                if (type == W.StyleValues.Numbering) return StyleType.List;
                return StyleType.Paragraph;
            }
        }

        public Font Font => new(
            () => this.element.StyleRunProperties ??= new W.StyleRunProperties(),
            () => this.element.StyleRunProperties);
    }
}
