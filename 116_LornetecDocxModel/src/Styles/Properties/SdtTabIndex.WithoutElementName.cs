#region
using System.Diagnostics.CodeAnalysis;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Xml;
#endregion

namespace Lornetec.Docx.Model.Styles.Properties
{
    /// <summary>
    /// Specifies the navigation order index of this structured document tag.
    /// </summary>
    public sealed record SdtTabIndex : CtDecimal
    {
        /// <summary>
        /// Builds the record from the element.
        /// </summary>
        /// <param name="element">The element to parse.</param>
        /// <returns>The parsed element.</returns>
        public static SdtTabIndex From( IReadOnlyXElement element )
            => new SdtTabIndex( Conversions.FromCtDecimal( element ).Value );

        /// <summary>
        /// Lets SdtTabIndex(Value: 0) match by parameter name. This is why the out parameter keeps
        /// the property's casing.
        /// </summary>
        [SuppressMessage( "ReSharper", "BuiltInTypeReferenceStyleForMemberAccess" )]
        [SuppressMessage( "ReSharper", "RedundantNameQualifier" )]
        public void Deconstruct( out System.Int32 Value )
        {
            // Without this., the assignment would read the unassigned out parameter instead of the
            // stored index.
            Value = this.Value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SdtTabIndex"/> record.
        /// </summary>
        public SdtTabIndex(System.Int32 value) : base(value)
        {
        }
    }
}
