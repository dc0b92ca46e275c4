/*
 * Immutable math node that wraps a list of arguments between open and close strings, with a
 * separator string.
 */
using System.Collections.Generic;

namespace Lornetec.Docx.Layout.Model;

internal sealed record MathDelimiter(
  string Open,
  string Close,
  string Separator,
  DelimiterShape Shape,
  bool Grow,
  IReadOnlyList<MathArgument> Arguments) : MathNode;
