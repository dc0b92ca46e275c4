/*
 * Declares an Orleans serialization type-manifest provider whose configuration hook adds nothing
 * to the supplied options, so no serializers, codecs or types are registered through it.
 */
#pragma warning disable 162, 219, 414, 649, 693, 1591, 8669

#pragma warning disable CA1069
#pragma warning disable CA1822
#pragma warning disable CA1852
#pragma warning disable CA2208
#pragma warning disable RCS1018
#pragma warning disable SA1107

namespace OrleansCodeGen.ElraVan
{
    /// <summary>
    /// Attributes mark the class as generated and hide it from coverage and editor completion.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute ("OrleansCodeGen", "9.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal sealed class Metadata_ElraVan : global::Orleans.Serialization.Configuration.TypeManifestProviderBase
    {
        /// <inheritdoc/>
        protected override void ConfigureInner(global::Orleans.Serialization.Configuration.TypeManifestOptions config)
        {
        }
    }
}
