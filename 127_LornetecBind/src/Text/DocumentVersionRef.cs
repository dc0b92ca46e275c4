namespace Lornetec.Bind.Text;

/// <summary>
/// A versioned document slot within one unwind: the input's id and which of its versions.
/// `SourceVersion` is the version the source compared, so text and images can never
/// disagree about which version a slot refers to.
/// </summary>
public readonly record struct DocumentVersionRef(string DocumentId, int SourceVersion);
