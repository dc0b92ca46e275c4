/*
 * Names a document part by its type and an optional id.
 */
using System;

namespace Lornetec.Docx.ChangeList.Models.Operations
{
    [Serializable]
    public sealed record PartAnnotation(PartType PartType, string Id)
    {
      /// <inheritdoc />
      public override string ToString() =>
        Id is not null ? $"{PartType}-{Id}" : $"{PartType}";
    }
}
