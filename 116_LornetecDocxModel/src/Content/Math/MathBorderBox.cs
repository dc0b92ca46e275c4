using System.Collections.Generic;
using Lornetec.Docx.Schema;
using System.Linq;

namespace Lornetec.Docx.Model.Content.Math
{
    public class MathBorderBox : StyledMathElement
    {
        public MathArgument Argument => Elements<MathArgument>().Single();
        public MathBorderBox(MathBorderBox other) : base(other)
        {
            // The revision is copied explicitly so that the clone keeps its tracked-change mark.
            this.Revision = other.Revision;
        }

        /// <summary>
        /// Children are added in schema order (m:borderBox); the properties are written ahead of them.
        /// </summary>
        public MathBorderBox(MathArgument argument, MathElementProperties properties)
            : base(XNames.M.borderBox, properties)
        {
            Add(argument);
        }

        /// <summary>
        /// Copies the name, properties and revision; the children only when withChildren is set.
        /// </summary>
        private MathBorderBox(MathBorderBox other, bool withChildren)
            : base(other, withChildren)
        {
        }

        public override DocxContentContainer CloneWithoutChildren() => new MathBorderBox(this, withChildren: false);

        public override DocxContent Clone() => new MathBorderBox(this);
    }
}
