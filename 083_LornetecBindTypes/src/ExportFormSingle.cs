namespace Lornetec.Bind.Types;

/// <summary>
/// One output covering every document.
/// </summary>
public sealed record ExportFormSingle : ExportForm;
