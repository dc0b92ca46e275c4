/*
 * Wraps a w:pict element as stored XML, together with its type and the relationships it
 * references, and puts it back into a run on output. Obj itself is never edited. WithXml runs a
 * caller's edit on Obj.Clone() and builds a new instance through the virtual WithObj, which
 * subclasses override to keep their own type. SetBackgroundColour uses that path to recolour every
 * VML shape below the element. On output, ToXElementCore lets the part rewrite relationship ids in
 * the cloned XML, and ToXElement places the result in the styled run.
 */
using Lornetec.Docx.Schema.XNames;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Lornetec.Docx.Model.Extensions;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content
{
    /// <summary>
    /// A <c>pict</c> content container, which houses various other content, like text boxes.
    /// </summary>
    public class Pict : StyledDocxRunContentContainer<Pict>
    {
        protected readonly IReadOnlyXElement Obj;
        /// <summary>
        /// Relationships used by the XML in Obj, keyed by string; copies made by the constructors
        /// share this same dictionary instance.
        /// </summary>
        protected readonly Dictionary<string, ModelRelationship> RelatedParts;
        
        private readonly PictType _type;
        public PictType Type => _type;

        /// <summary>
        /// Read from Obj on every access by AltTextReader, over its VML elements, using the alt and
        /// o:title attributes.
        /// </summary>
        public string? AltText => AltTextReader.Read(
            Obj,
            AltTextReader.VmlElements,
            VMLUnprefixed.alt,
            O.title
        );
        
        public Pict(IReadOnlyXElement obj, PictType type, Dictionary<string, ModelRelationship> relatedParts)
        {
            // Precondition: obj must be the w:pict element itself, not a wrapper or a child of it.
            Assert.That(obj.Name == W.pict, "obj.Name == W.pict");

            Obj = obj;
            _type = type;
            RelatedParts = relatedParts;
        }
        
        public Pict(Pict other) : base(other)
        {
            Obj = other.Obj;
            _type = other.Type;
            RelatedParts = other.RelatedParts;
        }

        /// <summary>
        /// Used by WithObj: keeps Type and RelatedParts from other but takes the edited XML.
        /// </summary>
        protected Pict(Pict other, IReadOnlyXElement obj) : base(other)
        {
            Obj = obj;
            _type = other.Type;
            RelatedParts = other.RelatedParts;
        }

        public Pict WithXml(Action<XElement> edit)
        {
            var obj = Obj.Clone();
            edit(obj);
            return WithObj(obj);
        }

        protected virtual Pict WithObj(IReadOnlyXElement obj) => 
            new Pict(this, obj);

        /// <summary>
        /// Attempts to set the background colour.
        /// WARNING: This method is not specific to the image, hence it may try to set the background colour of any other Pict content within the same part.
        /// </summary>
        public Pict SetBackgroundColour(Color fill) =>
            WithXml(xml => FillShapes(xml, fill));

        internal static void FillShapes(XElement xml, Color fill)
        {
            // The shapes are collected first so the query is not evaluated lazily while their
            // attributes change.
            foreach (var shape in xml.Descendants(VML.shape).ToArray())
            {
                // Substring(1) drops the leading hash asked for by leadingHash, leaving a bare hex
                // value for fillcolor.
                SetSolidFill(shape, fill.ToHexRgb(leadingHash: true).Substring(1));
            }
        }
        
        public static void SetSolidFill(XElement shape, string fillcolor)
        {
            shape.SetAttributeValue("filled", "t");
            shape.SetAttributeValue(VMLUnprefixed.fillcolor, fillcolor);

            // inserting a fill node without restrictions
            // will fully override other properties
            // like opacity, 
            // type, etc.
            foreach (var fill in shape.Elements(VML.Namespace + "fill")) 
            {
                // Every attribute except opacity and namespace declarations is removed from each
                // v:fill child; ToList is needed because removing attributes while enumerating
                // them would break the enumeration.
                fill
                    .Attributes()
                    .Where(a => !a.IsNamespaceDeclaration && a.Name != "opacity")
                    .ToList()
                    .ForEach(a => a.Remove());
            }
        }

        public override DocxContent Clone() => 
            new Pict(this);
        

        public override IEnumerable<XElement> ToXElement(IModelPartContext part)
        {
            var xml = ToXElementCore(part);
            var run = GetStyledRun();
            run.Add(xml);
            yield return run.Wrap(Revision);
        }

        protected XElement ToXElementCore(IModelPartContext part)
        {
            var xml = Obj.Clone();

            // With no part context, the relationship ids are left as stored in Obj.
            if (part != null)
                part.RewriteRelationshipIds(xml, RelatedParts);

            return xml;
        }

        public override DocxContentContainer CloneWithoutChildren() => new Pict(this);
    }
}
