#region
using System.Diagnostics.CodeAnalysis;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Xml;
#endregion

namespace Lornetec.Docx.Model.Styles.Properties
{
    /// <summary>
    /// Specifies that this structured document tag's contents is currently displaying placeholder text
    /// </summary>
    public sealed record SdtShowingPlaceholder : CtOnOff
    {
        /// <summary>
        /// Builds the record from the element.
        /// </summary>
        /// <param name="element">The element to parse.</param>
        /// <returns>The parsed element.</returns>
        public static SdtShowingPlaceholder From( IReadOnlyXElement element )
            => new SdtShowingPlaceholder( Conversions.CtOnOffToBool( element ).Value );

        /// <summary>
        /// Enables positional patterns such as SdtShowingPlaceholder(true). Record equality also
        /// compares the runtime type, so this never equals an SdtTemporary holding the same flag.
        /// </summary>
        [SuppressMessage( "ReSharper", "BuiltInTypeReferenceStyleForMemberAccess" )]
        [SuppressMessage( "ReSharper", "RedundantNameQualifier" )]
        public void Deconstruct( out bool Value )
        {
            // this. is required because the out parameter shadows the inherited property.
            Value = this.Value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SdtShowingPlaceholder"/> record.
        /// </summary>
        public SdtShowingPlaceholder(bool value) : base(value)
        {
        }
    }
}
