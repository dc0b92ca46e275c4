/*
 * Immutable math node holding a script kind plus base, sub and sup arguments.
 */
namespace Lornetec.Docx.Layout.Model;

internal sealed record MathScriptNode(MathScriptKind Kind, MathArgument Base, MathArgument Sub, MathArgument Sup)
  : MathNode;
