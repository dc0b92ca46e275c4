/*
 * Data-contract holder for six optional color strings, one per change kind (insert, delete, both
 * halves of a replace, both ends of a move); the DataMember names fix the snake_case keys used in
 * serialized form.
 */
using System.Runtime.Serialization;

namespace Lornetec.PDF.Common.Exports;

[Serializable]
[DataContract]
public class Colors
{
    [DataMember (Name = "insert")]
    public string? Insert { get; set; }

    [DataMember (Name = "delete")]
    public string? Delete { get; set; }

    [DataMember (Name = "replace_insert")]
    public string? ReplaceInsert { get; set; }

    [DataMember (Name = "replace_delete")]
    public string? ReplaceDelete { get; set; }

    [DataMember (Name = "move_from")]
    public string? MoveFrom { get; set; }

    [DataMember (Name = "move_to")]
    public string? MoveTo { get; set; }
}
