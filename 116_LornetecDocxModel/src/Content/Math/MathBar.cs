using System.Collections.Generic;
using Lornetec.Docx.Schema;
using System.Linq;

namespace Lornetec.Docx.Model.Content.Math
{
    public class MathBar : StyledMathElement
    {
        /// <summary>
        /// Single throws unless exactly one argument child is present.
        /// </summary>
        public MathArgument Argument => Elements<MathArgument>().Single();

        public MathBar(MathBar other) : base(other)
        {
            // The revision is set again after the base copy, so the clone keeps its change mark.
            this.Revision = other.Revision;
        }

        /// <summary>
        /// Children are added in schema order (m:bar); the properties are written ahead of them.
        /// </summary>
        public MathBar(MathArgument argument, MathElementProperties properties)
            : base(XNames.M.bar, properties)
        {
            Add(argument);
        }

        /// <summary>
        /// Copies the name, properties and revision; the children only when withChildren is set.
        /// </summary>
        private MathBar(MathBar other, bool withChildren)
            : base(other, withChildren)
        {
        }

        public override DocxContentContainer CloneWithoutChildren() => new MathBar(this, withChildren: false);

        public override DocxContent Clone() => new MathBar(this);
    }
}
