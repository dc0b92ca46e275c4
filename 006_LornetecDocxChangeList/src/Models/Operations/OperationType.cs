/*
 * Kinds of edit operation, reported through IOperation.Type; JSON serialization goes through
 * CamelCaseStringEnumConverter.
 */
using System;
using Lornetec.Json;
using Newtonsoft.Json;

namespace Lornetec.Docx.ChangeList.Models.Operations;

[Serializable]
[JsonConverter(typeof(CamelCaseStringEnumConverter))]
[Flags]
public enum OperationType
{
    /// <summary>
    /// Numbering starts at 1, so the default value 0 matches no named member.
    /// </summary>
    Match         = 1,
    Deletion      = 2,
    Insertion     = 3,
    Replacement   = 4,
    MoveTo        = 5,
    MoveToDeletion = 6,
    MoveToInsertion = 7,
    MoveFrom = 8,
    CellDeletion = 9,
    CellInsertion = 10,
    CellHMerge = 11,
    CellHSplit = 12,
    Modification = 13
}
