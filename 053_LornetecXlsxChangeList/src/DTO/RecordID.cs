using System;
using Lornetec.Json;
using Newtonsoft.Json;
namespace Lornetec.Xlsx.ChangeList.DTO;

/// <summary>
/// Optional mark up explaining the meaning of diff operations
/// </summary>
[Serializable]
[JsonConverter(typeof(LispCaseStringEnumConverter))]
public enum OperationKind
{
    /// <summary>
    /// An insertion operation
    /// </summary>
    Insertion,

    /// <summary>
    /// A deletion operation
    /// </summary>
    Deletion,

    /// <summary>
    /// A sheet name modification   
    /// </summary>
    SheetLabelModification,

    /// <summary>
    /// A value content modification   
    /// </summary>
    Modification,

    /// <summary>
    /// A formula modification 
    /// </summary>
    FormulaModification,
}

/// <summary>
/// Optional mark up explaining the meaning of sub-edit operations
/// </summary>
[Serializable]
[JsonConverter(typeof(LispCaseStringEnumConverter))]
public enum PrimitiveEditKind
{
    /// <summary>
    /// An inline sub-match
    /// </summary>
    InlineSubMatch,

    /// <summary>
    /// The edit inserts some text
    /// </summary>
    Insertion,

    /// <summary>
    /// The edit removes some text
    /// </summary>
    Deletion,

    /// <summary>
    /// The edit replaces some text
    /// </summary>
    Replacement,
}

/// <summary>
/// Optional mark up explaining the meaning of atomic region types
/// </summary>
[Serializable]
[JsonConverter(typeof(LispCaseStringEnumConverter))]
public enum RegionKind
{
    /// <summary>
    /// The region is a worksheet
    /// </summary>
    Worksheet,

    /// <summary>
    /// The region is a row
    /// </summary>
    Row,

    /// <summary>
    /// The region is a column
    /// </summary>
    Column,

    /// <summary>
    /// The region is a range of rows
    /// </summary>
    RowRange,

    /// <summary>
    /// The region is a range of columns
    /// </summary>
    ColumnRange,

    /// <summary>
    /// The region is a cell
    /// </summary>
    Cell,

    /// <summary>
    /// The region is a range of cells
    /// </summary>
    CellRange,
}
