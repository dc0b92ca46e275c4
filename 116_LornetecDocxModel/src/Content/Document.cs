/*
 * Models the root document part as a container whose children are normally a single Body, together
 * with the namespace declarations written on the root element. Serialization emits w:document
 * carrying those declarations as attributes, followed by each child's output for the given part.
 */
using Lornetec.Docx.Model.Extensions;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;
using Lornetec.Xml;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Docx.Model.Content
{
    public partial class Document : DocxContentContainer
    {
        private readonly NamespaceDeclarations _namespaceDeclarations;

        protected Document(NamespaceDeclarations namespaceDeclarations)
        {
            _namespaceDeclarations = namespaceDeclarations;
        }
        public Document(Body body, NamespaceDeclarations declarations) : this(declarations)
        {
            Add(body);
        }

        internal Document(IEnumerable<IDocxContent> contents, NamespaceDeclarations declarations) : this(declarations)
        {
            Add(contents);
        }

        /// <summary>
        /// Returns the first Body child; the null-forgiving operator assumes one is present.
        /// </summary>
        public Body Body => this.Element<Body>()!;

        public NamespaceDeclarations NamespaceDeclarations => _namespaceDeclarations;

        public override DocxContent Clone()
        {
            // Gives a childless document through the parameterless constructor instead of passing
            // NamespaceDeclarations along.
            if (!Elements().Any())
            {
                return new Document();
            }
            // Every top-level child is cloned and carried into the copy.
            return new Document(Elements().Select(e => e.Clone()), NamespaceDeclarations);
        }

        public override DocxContentContainer CloneWithoutChildren()
        {
            return new Document();
        }

        /// <summary>
        /// Unlike ComplexField, this passes the part context down to every child.
        /// </summary>
        public override IEnumerable<XElement> ToXElement(IModelPartContext? part)
        {
            yield return
                new(
                    XNames.W.document,
                    NamespaceDeclarations.ToXAttributes().ToArray(),
                    Elements().Select(e => e.ToXElement(part)).ToArray());
        }
    }
}
