/*
 * A single token within a named move, carrying the move's type, author and name.
 */
using Lornetec.Docx.ChangeList.Models.Tokens;

namespace Lornetec.Docx.ChangeList.Models.Operations
{
    internal sealed record MoveSubOperation(
      OperationType Type, 
      string Author,  
      string MoveName,
      RunContentToken Token
      
    ) 
      : IUnaryOperation
    {
      /// <summary>
      /// Lets this record be read as a unary operation by exposing its run content token as a plain
      /// Token.
      /// </summary>
      Token IUnaryOperation.Token => Token;

      /// <inheritdoc />
      public override string ToString() => $"{Type}({MoveName}) {Token.AsText()}";
    }
  
}
