namespace Lornetec.Docx.Compare.LayoutAgnostic;

/// <summary>
/// An instruction in a <see cref="ProjectionResult"/> program.
/// </summary>
internal abstract record ProjectionAction;
