/*
 * Groups the sub-operations of one named move under a single operation and records the regions
 * their tokens cover.
 */
using System;
using System.Linq;
using Lornetec.Docx.ChangeList.Models.Primitives;
using Lornetec.Docx.ChangeList.Models.Tokens;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.ChangeList.Models.Operations
{
  internal sealed record MoveOperation(
      OperationType Type, 
      string Author,  
      string MoveName,
      ImmutableList<MoveSubOperation> SubOperations,
      ImmutableList<Region> Regions
      
    ) 
      : IOperation
    {

      /// <summary>
      /// Builds the operation from its sub-operations, so the regions always come from the tokens
      /// rather than being passed in. The primary constructor does not run the type check.
      /// </summary>
      public static MoveOperation From(OperationType type, string author, string moveName,
        ImmutableList<MoveSubOperation> subOperations)
      {
        // Only MoveFrom or MoveTo are accepted here; the other move kinds fail this assertion.
        Assert.That(type.IsAnyOf(OperationType.MoveFrom, OperationType.MoveTo));
        // Takes each sub-operation's token in list order, merges them into regions and widens the
        // result with AsFullRegion.
        var regions = subOperations.Select(op=>op.Token).AggregateRegions().AsFullRegion();
        return new MoveOperation(type, author, moveName, subOperations, regions);
      }    



    }
  
}
