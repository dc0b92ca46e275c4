/*
 * Rebuilds both sides of an edit script, with equal text going to both, Del text to the left and
 * Ins text to the right for DelIns and Move. Returns true only when both match the originals
 * exactly; any other operation throws.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Lornetec.Collections;

namespace Lornetec.CDiff;

internal static class Validator
{
  public static bool IsValidEditScript(EditScript edits, string origLeft, string origRight)
  {
    var nLeft = new StringBuilder();
    var nRight = new StringBuilder();

    foreach(var node in edits)
    {
      var op = node.Value;
      switch (op.Op)
      {
        case Op.Eq:
          nLeft.Append(op.Eq);
          nRight.Append(op.Eq);
          break;
        case Op.DelIns:
        case Op.Move:
          nLeft.Append(op.Del);
          nRight.Append(op.Ins);
          break;
        default:
          throw new InvalidOperationException($"unknown operation: {op.Op}");
      }
    }

    return nLeft.ToString() == origLeft && nRight.ToString() == origRight;

  }
}
