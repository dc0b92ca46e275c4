/*
 * Reads a style id from the element's w:val attribute and writes it back the same way; equality
 * and hashing add that id to the base property comparison.
 */
using System.Diagnostics.CodeAnalysis;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Format.Styles
{
	/// <summary>
	/// Serves as a superclass for character and paragraph style references.
	/// </summary>
	public abstract class StyleReference : StyleProperty
	{
		public string StyleId { get; }

		[SuppressMessage("Style", "IDE0060:Unused parameter")]
		protected StyleReference(IReadOnlyXElement element, XName name) : base(name)
		{
			Assert.That(element.Name == name);
			// The assertion fails when w:val is absent, so each instance built here holds a style
			// id.
			StyleId = element.Attribute(XNames.W.val).AssertNotNull().Value;
		}

		#region [Rule: Use backing store as storage (ideally)]

		public override XElement ToXElement()
		{
			return new XElement(
				this.XName,
				new XAttribute(XNames.W.val, this.StyleId));
		}

		#endregion

		#region [Rule: Equality of numerical representations]

		public override bool Equals(StyleProperty? other)
		{
			// Two references match only if the base comparison passes and their ids are equal.
			return base.Equals(other)
				&& other is StyleReference that
				&& that.StyleId == this.StyleId;
		}

		public override int GetHashCode()
		{
			int hash = base.GetHashCode();
			hash = hash * 397 ^ this.StyleId.GetHashCode();
			return hash;
		}

		#endregion
	}
}
