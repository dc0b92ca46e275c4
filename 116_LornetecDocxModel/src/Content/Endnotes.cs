/*
 * Models the root of an endnotes part: an ordered list of Endnote children plus the namespace
 * declarations to emit. It serializes as a single w:endnotes element whose attributes are those
 * declarations, followed by each endnote's XML in order. Clone and CloneWithoutChildren both keep
 * the same declarations, so a copied part declares the same namespace prefixes.
 */
namespace Lornetec.Docx.Model.Content
{
    using System.Collections.Generic;
    using System.Linq;
    using Extensions;
    using Packaging;
    using Schema;
    using Xml;
    using Ids;

    public class Endnotes : DocxContentContainer
    {
        /// <summary>
        /// Only records the declarations; the public constructors add the endnotes.
        /// </summary>
        protected Endnotes(NamespaceDeclarations namespaceDeclarations)
        {
            this.NamespaceDeclarations = namespaceDeclarations;
        }

        /// <summary>
        /// An empty endnotes part root that declares the default WordprocessingML namespaces, for a part that is
        /// missing or parses to nothing.
        /// </summary>
        public Endnotes()
            : this(System.Array.Empty<Endnote>(), NamespaceDeclarations.Default)
        {
        }

        public Endnotes(IEnumerable<Endnote> content, NamespaceDeclarations declarations)
            : this(declarations)
        {
            this.Add(content);
        }

        public IEnumerable<Endnote> Content => this.Elements().Cast<Endnote>();
        
        public NamespaceDeclarations NamespaceDeclarations { get; }

        /// <summary>
        /// Passes the current endnotes and the same declarations to the public constructor.
        /// </summary>
        public override DocxContent Clone() => new Endnotes(this.Content, this.NamespaceDeclarations);

        public override DocxContentContainer CloneWithoutChildren()
        {
            return new Endnotes(Enumerable.Empty<Endnote>(), this.NamespaceDeclarations);
        }

        public override IEnumerable<XElement> ToXElement(IModelPartContext part)
        {
            // Namespace declarations go on the root so that descendant elements can use their
            // prefixes.
            yield return new XElement(XNames.W.endnotes,
                this.NamespaceDeclarations.ToXAttributes().ToArray(),
                this.Elements().Select(e => e.ToXElement(part)).ToArray());
        }
    }
}
