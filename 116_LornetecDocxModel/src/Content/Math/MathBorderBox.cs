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
        public override DocxContent Clone() => new MathBorderBox(this);
    }
}
