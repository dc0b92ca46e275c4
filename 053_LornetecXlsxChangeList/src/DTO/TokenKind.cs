using System;
using Lornetec.Json;
using Newtonsoft.Json;
namespace Lornetec.Xlsx.ChangeList.DTO;

/// <summary>
/// The kind or category of token embedded in either a source or target scope
/// </summary>
[Serializable]
[JsonConverter(typeof(LispCaseStringEnumConverter))]
public enum TokenKind
{
    /// <summary>
    /// kind of worksheet label
    /// </summary>
    WorksheetLabel,

    /// <summary>
    /// kind of worksheet
    /// </summary>
    Worksheet,

    /// <summary>
    /// kind of column
    /// </summary>
    ElasticColumn,

    /// <summary>
    /// kind of row
    /// </summary>
    ElasticRow,

    /// <summary>
    /// kind of vector range
    /// </summary>
    ElasticVectorRange,

    /// <summary>
    /// Kind of cell
    /// </summary>
    ElasticCell,

    /// <summary>
    /// Kind of cell range
    /// </summary>
    ElasticCellRange,

    /// <summary>
    /// Kind of text metadata
    /// </summary>
    TextMeta,
}
