/*
 * Wraps the img element as a revisable container that can also be marked cut or pasted, exposing
 * src, width and height as typed properties. These properties read and write the shared attribute
 * collection by key.
 */
using System.Globalization;

namespace Lornetec.Html.Model.Elements
{
    [HtmlTag("img")]
    public class HtmlImage : MoveableContainer, IIndivisibleRunContent
    {
        public HtmlImage() : base(null) { }
        
        internal HtmlImage(Attributes attributes) : base(attributes) { }

        public string Src
        {
            get => Attributes["src"];
            set => Attributes["src"] = value;
        }

        public int? Width
        {
            get
            {
                // A missing value yields null. So does a value int.TryParse rejects, such as
                // "50%", rather than throwing.
                var width = Attributes["width"];
                return width != null && int.TryParse(width, out var result)
                    ? result
                    : null;
            }
            // Invariant culture keeps the stored digits independent of the current culture, so
            // 1200 is written as "1200". A null width passes null to the indexer.
            set => Attributes["width"] = value?.ToString(CultureInfo.InvariantCulture);
        }
        
        public int? Height
        {
            get
            {
                var height = Attributes["height"];
                return height != null && int.TryParse(height, out var result)
                    ? result
                    : null;
            }
            set => Attributes["height"] = value?.ToString(CultureInfo.InvariantCulture);
        }
    }
}
