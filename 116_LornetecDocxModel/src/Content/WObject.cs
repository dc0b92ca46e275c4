/*
 * Models a w:object run element, keeping its XML read-only together with the relationships it
 * refers to, so they can be remapped on output. Edits never change the stored XML: WithXml clones
 * it, applies the caller's change and returns a new instance that keeps the type, styling and
 * relationship map. When written, the element is cloned again, its relationship ids are rewritten
 * for the target part, and it is placed in a styled run wrapped with the revision.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Lornetec.Docx.Model.Extensions;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content
{
    public class WObject : StyledDocxRunContent<WObject>
    {
        private readonly IReadOnlyXElement obj;
        private readonly Dictionary<string, ModelRelationship> relatedParts;

        public WObjectType Type { get; }

        public string AltText => AltTextReader.Read(this.obj,
            AltTextReader.VmlElements,
            XNames.VMLUnprefixed.alt,
            XNames.O.title);

        public WObject(IReadOnlyXElement obj,
            WObjectType type,
            Dictionary<string, ModelRelationship> relatedParts)
        {
            // Only a w:object element is accepted; any other name fails the assertion.
            Assert.That(obj.Name == XNames.W.@object);

            this.obj = obj;
            Type = type;
            this.relatedParts = relatedParts;
        }

        // shallow copy
        public WObject(WObject other) : base(other)
        {
            obj = other.obj;
            Type = other.Type;
            relatedParts = other.relatedParts;
        }

        private WObject(WObject other, IReadOnlyXElement obj) : base(other)
        {
            this.obj = obj;
            Type = other.Type;
            this.relatedParts = other.relatedParts;
        }

        public WObject WithXml(Action<XElement> edit)
        {
            var xElement = obj.Clone();
            edit(xElement);
            return new(this, xElement);
        }

        public WObject SetBackgroundColour(Color fill) => WithXml(xml => Pict.FillShapes(xml, fill));

        public override DocxContent Clone() => new WObject(this);

        public override IEnumerable<XElement> ToXElement(IModelPartContext part)
        {
            var clone = obj.Clone();
            // With no part context the clone keeps its relationship ids as they are.
            part?.RewriteRelationshipIds(clone, relatedParts);

            var run = GetStyledRun();
            run.Add(clone);
            yield return run.Wrap(Revision);
        }
    }
}
