using System.Collections.Generic;
using Lornetec.Docx.Schema;
using System.Linq;

namespace Lornetec.Docx.Model.Content.Math
{
    public class MathBox : StyledMathElement
    {
        public MathArgument Argument => Elements<MathArgument>().Single();
        public MathBox(MathBox other) : base(other)
        {
            // The revision is carried over so that the clone keeps its tracked-change mark.
            this.Revision = other.Revision;
        }

        /// <summary>
        /// Children are added in schema order (m:box); the properties are written ahead of them.
        /// </summary>
        public MathBox(MathArgument argument, MathElementProperties properties)
            : base(XNames.M.box, properties)
        {
            Add(argument);
        }

        /// <summary>
        /// Copies the name, properties and revision; the children only when withChildren is set.
        /// </summary>
        private MathBox(MathBox other, bool withChildren)
            : base(other, withChildren)
        {
        }

        public override DocxContentContainer CloneWithoutChildren() => new MathBox(this, withChildren: false);

        public override DocxContent Clone() => new MathBox(this);
    }
}
