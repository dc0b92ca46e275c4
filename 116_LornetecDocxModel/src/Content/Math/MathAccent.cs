using System.Collections.Generic;
using Lornetec.Docx.Schema;
using System.Linq;

namespace Lornetec.Docx.Model.Content.Math
{
    public partial class MathAccent : StyledMathElement
    {
        /// <summary>
        /// Single throws unless there is exactly one argument child.
        /// </summary>
        public MathArgument Argument => Elements<MathArgument>().Single();

        /// <summary>
        /// Children are added in schema order (m:acc); the properties are written ahead of them.
        /// </summary>
        public MathAccent(MathArgument argument, MathElementProperties properties)
            : base(XNames.M.acc, properties)
        {
            Add(argument);
        }

        /// <summary>
        /// Copies the name, properties and revision; the children only when withChildren is set.
        /// </summary>
        private MathAccent(MathAccent other, bool withChildren)
            : base(other, withChildren)
        {
        }

        public override DocxContentContainer CloneWithoutChildren() => new MathAccent(this, withChildren: false);

        /// <summary>
        /// Copies the properties, revision and argument.
        /// </summary>
        public MathAccent(MathAccent other)
            : base(other)
        {
        }

        public override DocxContent Clone() => new MathAccent(this);
    }
}
