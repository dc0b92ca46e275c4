/*
 * Represents an on/off run property, read from an element through CtOnOffToBool or built directly
 * from a bool. When written out, an active toggle is a bare element and an inactive one carries a
 * w:val from BoolToStOnOff. Merging two toggles XORs their states and rebuilds a concrete toggle
 * with the same element name through TogglePropertyFactory.
 */
using System.Diagnostics.CodeAnalysis;
using Lornetec.Docx.Format.Utils;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Format.Styles
{
	public abstract class ToggleProperty : StyleProperty
	{
		public bool IsActive { get; }

		[SuppressMessage("Style", "IDE0060:Unused parameter")]
		protected ToggleProperty(IReadOnlyXElement element, XName name) : base(name)
		{
			Assert.That(element.Name == name);
			this.IsActive = Conversions.CtOnOffToBool(element);
		}

		protected ToggleProperty(bool value, XName name) : base(name)
		{
			this.IsActive = value;
		}

		#region [Rule: Use backing store as storage (ideally)]

		public override IReadOnlyXAttribute? Attribute(XName name)
		{
			Assert.That(name == XNames.W.val);
			// Only the off state gets an attribute, since in OOXML an on/off element without w:val
			// already means on.
			if (!this.IsActive)
				return Conversions.BoolToStOnOff(this.IsActive);
			return null;
		}

		public override XElement ToXElement()
		{
			return new XElement(this.XName, this.Attribute(XNames.W.val));
		}

		#endregion

		internal override StyleProperty Merge(StyleProperty other)
		{
			// Both active gives inactive, for example true ^ true = false, so bold applied over
			// bold turns off; the cast throws if other is not a toggle.
			bool toggled = this.IsActive ^ ((ToggleProperty)other).IsActive;
			return TogglePropertyFactory.Create(this.XName, toggled);
		}

		#region [Rule: Equality of numerical representations]

		private bool ExactlyEquals(ToggleProperty that)
		{
			// The element name is part of the comparison, so Bold and Italic in the same state are
			// not equal.
			return this.XName == that.XName && this.IsActive == that.IsActive;
		}

		public override bool Equals(StyleProperty? other)
		{
			// Compares the element name and IsActive, so a Bold and an Italic with the same
			// state count as different.
			return other is ToggleProperty that && this.ExactlyEquals(that);
		}

		public override bool Equals(object? obj)
		{
			return obj is ToggleProperty that && this.ExactlyEquals(that);
		}

		public override int GetHashCode()
		{
			return (this.XName.GetHashCode() * 397) ^ this.IsActive.GetHashCode();
		}

		#endregion
	}
}
