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
        public override DocxContent Clone() => new MathBar(this);
    }
}
