/*
 * Classes of math atoms; Ordinary is zero and so is the default.
 */
namespace Lornetec.Docx.Layout.Engine.MathLayout;

internal enum MathAtomClass
{
    Ordinary,
    Operator,
    Binary,
    Relation,
    Open,
    Close,
    Punctuation,
    Inner,
}
