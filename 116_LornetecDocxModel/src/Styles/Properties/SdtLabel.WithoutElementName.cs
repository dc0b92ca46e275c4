#region
using System.Diagnostics.CodeAnalysis;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Xml;
#endregion

namespace Lornetec.Docx.Model.Styles.Properties
{
    /// <summary>
    /// Specifies the label of this structured document tag.
    /// </summary>
    public sealed record SdtLabel : CtDecimal
    {
        /// <summary>
        /// Builds the record from the element.
        /// </summary>
        /// <param name="element">The element to parse.</param>
        /// <returns>The parsed element.</returns>
        public static SdtLabel From( IReadOnlyXElement element )
            => new SdtLabel( Conversions.FromCtDecimal( element ).Value );

        /// <summary>
        /// Lets SdtLabel(var n) match in a positional pattern. Record equality includes the runtime
        /// type, so SdtLabel(3) and SdtTabIndex(3) stay unequal.
        /// </summary>
        [SuppressMessage( "ReSharper", "BuiltInTypeReferenceStyleForMemberAccess" )]
        [SuppressMessage( "ReSharper", "RedundantNameQualifier" )]
        public void Deconstruct( out System.Int32 Value )
        {
            // this. selects the inherited property over the out parameter of the same name.
            Value = this.Value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SdtLabel"/> record.
        /// </summary>
        public SdtLabel(System.Int32 value) : base(value)
        {
        }
    }
}
