/*
 * Immutable pairing of an element name with its position index and a flag telling whether that
 * position is unique; instances come only from From or the & operator.
 */
using Lornetec.Xml;

namespace Lornetec.Docx.Schema
{
	public class OrderedXsdElement
	{
		private readonly XName _name;
		private readonly int _index;
		private readonly bool _hasUniqueOrder;

		public XName Name => _name;
		public int Index => _index;
		public bool HasUniqueOrder => _hasUniqueOrder;

		private OrderedXsdElement(XName name, int index, bool hasUniqueOrder)
		{
			this._name = name;
			this._index = index;
			this._hasUniqueOrder = hasUniqueOrder;
		}

		public static OrderedXsdElement From(XName name, int index, bool hasUniqueOrder)
		{
			return new OrderedXsdElement(name, index, hasUniqueOrder);
		}

		/// <summary>
		/// Returns a copy with the flag ANDed in, so once false it stays false: true &amp; false
		/// gives false, and a later &amp; true cannot restore it.
		/// </summary>
		public static OrderedXsdElement operator &(OrderedXsdElement element, bool hasUniqueOrder) => new OrderedXsdElement(element.Name, element.Index, element.HasUniqueOrder & hasUniqueOrder);

		public override string ToString() => $"ChildElement({this.Name.LocalName}, {this.Index}, {this.HasUniqueOrder})";
	}	
}
