/*
 * Wraps each table-of-contents complex field in the main part in a DR.tableOfContents element
 * before comparison. Afterwards it replaces every such wrapper with its own children. Any wrapper
 * already nested inside a TOC field is first stripped, and an empty wrapper is simply dropped.
 */
using System.Linq;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.Preprocessing.Steps
{
    internal class WrapTocFields : IProcessingStep
    {
        public void Preprocess(DocxDocument document)
        {
            var rootNode = document.MainDocxPart.XRoot!;

            // Reversing document order handles inner fields before the fields that contain them,
            // so an inner TOC wrapped here is later stripped when its outer field is reached. The
            // array keeps the tree edits from disturbing the enumeration.
            foreach (var complexField in rootNode.Descendants(DR.complexField).Reverse().ToArray())
            {
                if (!complexField.IsTableOfContents())
                {
                    continue;
                }

                foreach (var nestedTableOfContents in complexField.Descendants(DR.tableOfContents).ToArray())
                {
                    StripNestedTableOfContents(nestedTableOfContents);
                }
                var wrapper = new XElement(DR.tableOfContents);
                complexField.ReplaceWith(wrapper);
                wrapper.Add(complexField);
            }
        }

        public void Postprocess(DocxDocument document)
        {
            foreach (var tableOfContents in document.MainDocxPart.XRoot!.Descendants(DR.tableOfContents).ToArray())
            {
                var children = tableOfContents.Elements().ToArray();
                // The children are detached before the replacement, so they are moved into the
                // wrapper's place rather than copied from a parent that still holds them.
                children.Remove();
                tableOfContents.ReplaceWith(children.ToArray());
            }
        }

        private static void StripNestedTableOfContents(XElement tableOfContents)
        {
            var complexField = tableOfContents.Element(DR.complexField);
            if (complexField is null)
            {
                tableOfContents.Remove();
                return;
            }
            
            // The field is lifted out of its wrapper, then split into begin, separate and end and
            // removed with RemoveOptions.None.
            complexField.Remove();
            tableOfContents.ReplaceWith(complexField);
            var unwrapped = complexField.UnwrapComplexField();
            var (begin, separate, end) = unwrapped;
            ComplexFieldTransformer.RemoveComplexField(begin, separate, end, RemoveOptions.None);
        }
    }
}
