/*
 * Narrows an operation to one that acts on a single token.
 */
using Lornetec.Docx.ChangeList.Models.Tokens;

namespace Lornetec.Docx.ChangeList.Models.Operations;

internal interface IUnaryOperation : IOperation
{
    Token Token { get; }
}
