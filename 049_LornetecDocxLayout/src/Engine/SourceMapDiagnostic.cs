namespace Lornetec.Docx.Layout.Engine;

using System.Diagnostics.CodeAnalysis;

/// <summary>
/// The <see cref="ExperimentalAttribute"/> diagnostic ID for experimental
/// source-mapping APIs.
/// </summary>
internal static class SourceMapDiagnostic
{
    /// <summary>
    /// Callers must suppress this ID to use members marked experimental with it.
    /// </summary>
    internal const string Id = "DXL0001";
}
