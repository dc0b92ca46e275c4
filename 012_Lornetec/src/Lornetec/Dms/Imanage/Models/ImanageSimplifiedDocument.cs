namespace Lornetec.Dms.Imanage.Models;

#pragma warning disable SA1649, SA1402, SA1313 // simplified document model shape is fixed by iManage DMS contract

/// <summary>
/// Simplified representation of an iManage document.
/// </summary>
/// <param name="Id">iManage document identifier.</param>
/// <param name="HttpLink">Link to access the document via HTTP.</param>
/// <param name="Library">Document's workspace library name.</param>
public record ImanageSimplifiedDocument(string Id, string HttpLink, string Library);

#pragma warning restore SA1649, SA1402, SA1313
