using Lornetec.Docx.ChangeList.Models.Operations;
using Lornetec.Docx.ChangeList.Models.Tokens;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.ChangeList.Transforms;

/// <summary>
/// Processes operations by filtering out operations on tokens whose container was already inserted or moved,
/// keeping move operations.
/// </summary>
internal static class FilterChildOperations
{
  #region Static

  /// <summary>
  /// Runs the process.
  /// </summary>
  /// <param name="operations">The operations produced from this comparison.</param>
  /// <returns>The filtered operations.</returns>
  public static IEnumerable<IUnaryOperation> Run(IEnumerable<IUnaryOperation> operations)
  {
    HashSet<TokenId> coveredIds = new();

    foreach (IUnaryOperation operation in operations)
    {
      TokenId id = operation.Token.Id;
      // Move operations are kept even on covered tokens, but still add their own descendants to
      // the covered set.
      if (!coveredIds.Contains(id) || operation.Type.IsMoveOperation())
      {
        yield return operation;
        // Only operations seen earlier cover later ones, so a parent must precede its descendants
        // in the sequence.
        if (operation is {Token: ContainerToken container, Type: OperationType.Insertion or OperationType.MoveFrom or OperationType.MoveTo})
          coveredIds.AddRange(container.Descendants().Select(t => t.Id));
      }
    }
  }

  #endregion
}
