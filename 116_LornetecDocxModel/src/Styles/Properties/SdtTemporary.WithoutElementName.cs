#region
using System.Diagnostics.CodeAnalysis;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Xml;
#endregion

namespace Lornetec.Docx.Model.Styles.Properties
{
    /// <summary>
    /// Specifies that the parent structured document tag is temporary and shall be removed the first time that the
    /// document is edited.
    /// </summary>
    public sealed record SdtTemporary : CtOnOff
    {
        /// <summary>
        /// Builds the record from the element.
        /// </summary>
        /// <param name="element">The element to parse.</param>
        /// <returns>The parsed element.</returns>
        public static SdtTemporary From( IReadOnlyXElement element )
            => new SdtTemporary( Conversions.CtOnOffToBool( element ).Value );

        /// <summary>
        /// Enables positional patterns such as SdtTemporary(true). The out parameter is named Value
        /// so a named subpattern like SdtTemporary(Value: true) uses the inherited property's name.
        /// </summary>
        [SuppressMessage( "ReSharper", "BuiltInTypeReferenceStyleForMemberAccess" )]
        [SuppressMessage( "ReSharper", "RedundantNameQualifier" )]
        public void Deconstruct( out bool Value )
        {
            // The out parameter shadows the inherited property, so this. is required. A bare Value
            // would read the unassigned out parameter.
            Value = this.Value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SdtTemporary"/> record.
        /// </summary>
        public SdtTemporary(bool value) : base(value)
        {
        }
    }
}
