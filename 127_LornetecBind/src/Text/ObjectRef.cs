using System.Collections.Generic;

namespace Lornetec.Bind.Text;

/// <summary>
/// A reference to a specific object within a document, used to identify what to target.
/// </summary>
public abstract record ObjectRef
{
    /// <summary>A specific annotation by page and 0-based index on the page.</summary>
    public sealed record Annotation(int Page, int Index) : ObjectRef;

    /// <summary>A specific AcroForm field by fully-qualified name (e.g. <c>"Parent.Child"</c>).</summary>
    public sealed record Field(string FullName) : ObjectRef;

    /// <summary>A specific outline item by its breadcrumb path (e.g. <c>["Chapter 1", "Section 1.1"]</c>).</summary>
    public sealed record OutlineItem(IReadOnlyList<string> Path) : ObjectRef;

    /// <summary>A specific named destination by name.</summary>
    public sealed record NamedDestination(string Name) : ObjectRef;

    /// <summary>A specific page label by 0-based page index.</summary>
    public sealed record PageLabel(int Page) : ObjectRef;

    /// <summary>A specific document info key by name (e.g. <c>"Title"</c>, <c>"Author"</c>).</summary>
    public sealed record InfoKey(string Key) : ObjectRef;

    /// <summary>An XMP property by its full path (e.g. <c>"dc:creator"</c>).</summary>
    public sealed record XmpProperty(string Path) : ObjectRef;
}
