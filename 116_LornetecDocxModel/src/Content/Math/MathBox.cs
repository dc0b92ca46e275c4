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
        public override DocxContent Clone() => new MathBox(this);
    }
}
