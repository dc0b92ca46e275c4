/*
 * Gives a uniform way to list the tokens any operation touches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.ChangeList.Models.Tokens;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.ChangeList.Models.Operations
{
  internal static class OperationExtensions
  {
    public static IEnumerable<Token> GetTokens(this IOperation operation)
    {
      // Arm order matters: any IUnaryOperation, including MoveSubOperation, matches first. A
      // Replacement yields deletion then insertion, and a MoveOperation yields its sub-operation
      // tokens in order. Other types throw.
      return operation switch
      {
        IUnaryOperation unary => unary.Token.ToEnumerable(),
        Replacement replacement => new Token[] { replacement.Deletion, replacement.Insertion },
        MoveOperation move => move.SubOperations.Select(s => s.Token),
        _ => throw new ArgumentOutOfRangeException(nameof(operation))
      };
    }
  }
}
