/*
 * Edit operations that describe how one text became another. An Equal holds text common to both
 * sides, a DelIns holds deleted and inserted text, and a Move holds cut and pasted text with an id
 * and an optional nested edit script. The base class stores three builders but fills only those
 * its Op uses. The Del, Ins and Eq accessors assert that the caller asks for the side matching Op,
 * while LeftText and RightText pick the builder without asserting.
 */
using JetBrains.Annotations;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.IO;
using System.Text;
using Lornetec.Utilities.NetStandard.Diagnostics;

namespace Lornetec.Collections
{
    [PublicAPI]
    public abstract class Operation
    {
        public readonly Op Op;
        /// <summary>
        /// Deleted and inserted text, or for a Move the cut and pasted text; both stay null for an
        /// Equal.
        /// </summary>
        readonly StringBuilder delInsDel;
        readonly StringBuilder delInsIns;
        /// <summary>
        /// Common text of an Equal; null for the other kinds.
        /// </summary>
        readonly StringBuilder eq;

        /// <summary>
        /// Asserts that Op is not Eq, because an Equal never fills this builder; Ins follows the
        /// same rule.
        /// </summary>
        public StringBuilder Del
        {
            get
            {
                Assert.That(Op != Op.Eq, "Tried to call DelIns on an Eq");

                return delInsDel;
            }
        }

        public StringBuilder Ins
        {
            get
            {
                Assert.That(Op != Op.Eq, "Tried to call DelIns on an Eq");

                return delInsIns;
            }
        }

        /// <summary>
        /// Accepts only an Equal, since DelIns and Move keep this builder null.
        /// </summary>
        public StringBuilder Eq
        {
            get
            {
                Assert.That(Op == Op.Eq, "Tried to call Eq on a DelIns");

                return eq;
            }
        }

        /// <summary>
        /// Gets the text as it appears in the original document--i.e. the text of an equal block, or
        /// the text that was deleted in a DelIns
        /// </summary>
        public string LeftText
        {
            // For a Move this yields the cut text.
            get { return Op == Op.Eq ? eq.ToString() : delInsDel.ToString(); }
        }

        /// <summary>
        /// Gets the text as it appears in the edited document--i.e. the true text of an equal block,
        /// or the text that was inserted in a DelIns
        /// </summary>
        public string RightText
        {
            get { return Op == Op.Eq ? eq.ToString() : delInsIns.ToString(); }
        }

        /// <summary>
        /// Keeps the given builders by reference, so later changes to them show through every
        /// accessor.
        /// </summary>
        internal Operation(Op op, StringBuilder del, StringBuilder ins, StringBuilder eq)
        {
            Op = op;
            delInsDel = del;
            delInsIns = ins;
            this.eq = eq;
        }

        /// <summary>
        /// Renders a string as a quoted, escaped C# literal through the CodeDom C# provider, so a"b
        /// becomes "a\"b".
        /// </summary>
        protected static string ToLiteral(string input)
        {
            using (var writer = new StringWriter())
            {
                using (var provider = CodeDomProvider.CreateProvider("CSharp"))
                {
                    provider.GenerateCodeFromExpression(new CodePrimitiveExpression(input), writer,
                        new CodeGeneratorOptions());
                    return writer.ToString();
                }
            }
        }
    }

    [PublicAPI]
    public sealed class DelIns : Operation
    {
        /// <summary>
        /// The initializer is always replaced by the constructor's label argument.
        /// </summary>
        public readonly DelInsLabel Label = DelInsLabel.None;

        public DelIns(StringBuilder del, StringBuilder ins, DelInsLabel label = DelInsLabel.None)
            : base(Op.DelIns, del, ins, null!)
        {
            Label = label;
        }

        /// <summary>
        /// A null string stands for an empty side.
        /// </summary>
        public DelIns(string del, string ins, DelInsLabel label = DelInsLabel.None)
            : this(new StringBuilder(del), new StringBuilder(ins), label)
        {
        }

        public override string ToString()
        {
            return "DelIns(" + ToLiteral(Del.ToString()) + ", " + ToLiteral(Ins.ToString()) + ")";
        }
    }

    [PublicAPI]
    public sealed class Move : Operation
    {
        public readonly int Id;
        public EditScript Edits { get; private set; } = null!;

        /// <summary>
        /// Reuses the Del and Ins slots for the cut and pasted text; Edits stays null when no
        /// script is passed.
        /// </summary>
        public Move(StringBuilder cut, StringBuilder paste, int id, EditScript edits = null!)
            : base(Op.Move, cut, paste, null!)
        {
            Id = id;
            Edits = edits;
        }

        public override string ToString()
        {
            return $"Move(({Id})" + ToLiteral(Del.ToString()) + ", " + ToLiteral(Ins.ToString()) + ")";
        }
    }

    [PublicAPI]
    public sealed class Equal : Operation
    {
        /// <summary>
        /// Del and Ins stay null, so only Eq, LeftText and RightText apply to an Equal.
        /// </summary>
        public Equal(StringBuilder eq)
            : base(Op.Eq, null!, null!, eq)
        {
        }

        public Equal(string eq)
            : this(new StringBuilder(eq))
        {
        }

        public override string ToString()
        {
            return "Eq(" + ToLiteral(Eq.ToString()) + ")";
        }
    }
}
