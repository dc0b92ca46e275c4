using System;
using Lornetec.HttpListener.CompareTool.Models;

namespace Lornetec.HttpListener.CompareTool.Services.V2;

/// <summary>
/// DTO for document versions query response.
/// </summary>
public class DocumentVersionsQueryResponse
{
    /// <summary>
    /// Defaults to an empty array so serialized responses never carry a null list.
    /// </summary>
    public DocumentVersion[] Versions { get; set; } = Array.Empty<DocumentVersion>();
}
