using System.Linq;

namespace Lornetec.Docx.Model.Content.Math
{
    public partial class MathAccent : StyledMathElement
    {
        /// <summary>
        /// Single throws unless there is exactly one argument child.
        /// </summary>
        public MathArgument Argument => Elements<MathArgument>().Single();

        public override DocxContent Clone() => new MathAccent(this);
    }
}
