namespace Lornetec.Bind.Pdf.Assemble;

// Serializable binder plan: a tree of sections and comparison entries with
// host-absolute page ids. Pure data, no PDF object references, cacheable and
// renderable later.
public abstract record AssemblyNode(
    string Id,        // host-absolute stable anchor: "section@page" or "entry@page#inst" (or "entry@label")
    string Title);
