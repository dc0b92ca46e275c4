namespace Lornetec.Dms.Imanage.Models;

/// <summary>
/// A newly posted version of an iManage document.
/// </summary>
/// <param name="Id">iManage document identifier.</param>
/// <param name="HttpLink">Link to access the document via HTTP.</param>
/// <param name="Version">Version number the server gave the new version.</param>
public record ImanageSimplifiedDocumentVersion(string Id, string HttpLink, int Version);
