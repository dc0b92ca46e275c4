/*
 * Immutable math node holding an operator string with sub, sup and base arguments, plus grow and
 * hide flags.
 */
namespace Lornetec.Docx.Layout.Model;

internal sealed record MathNary(
  string Operator,
  LimitLocation? Limits,
  bool Grow,
  bool HideSub,
  bool HideSup,
  MathArgument Sub,
  MathArgument Sup,
  MathArgument Base) : MathNode;
