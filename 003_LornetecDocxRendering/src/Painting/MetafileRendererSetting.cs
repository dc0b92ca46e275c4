namespace Lornetec.Docx.Rendering.Painting;

/// <summary>Reads the DOCX_METAFILE_RENDERER switch.</summary>
internal static class MetafileRendererSetting
{
    internal const string VariableName = "DOCX_METAFILE_RENDERER";
    /// <summary>
    /// The variable is read once, when the type is initialized. Changing it later in the same
    /// process has no effect.
    /// </summary>
    private static readonly string unrecognized = Unrecognized(Environment.GetEnvironmentVariable(VariableName));

    internal static string UnrecognizedValue => unrecognized;

    /// <summary>The value when it is set but not recognized.</summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static string Unrecognized(string? value) => null;
}
