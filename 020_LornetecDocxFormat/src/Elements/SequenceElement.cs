/*
 * Ordering gives each added type the next index in the order the types were added, so the first
 * type gets 0 and the second gets 1. It looks the index up either by the runtime type of a value
 * or by an explicit type. SequenceElement stores an element name with attribute and child maps
 * keyed by XName, and rebuilds an XElement from them on demand. Because the children are keyed by
 * name, an element holds at most one child per name.
 */
using Lornetec.Docx.Schema;
using Lornetec.Xml;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Docx.Format.Elements
{
    internal class Ordering : IEnumerable<KeyValuePair<System.Type, int>>
    {
        private readonly Dictionary<System.Type, int> _store;

        public void Add(System.Type type)
        {
            // The index is the count before the add. Dictionary.Add throws on a repeated type, so
            // each type can be added only once.
            _store.Add(type, _store.Count);
        }

        public bool Contains<T>(T styleProp)
        {
            // The lookup uses the runtime type of the value, not T, so a value typed as a base
            // class finds its concrete type; a null value throws.
            return _store.ContainsKey(styleProp.GetType());
        }

        /// <summary>
        /// Uses the static type argument and throws KeyNotFoundException if that type was never
        /// added.
        /// </summary>
        public int Of<T>()
        {
            return _store[typeof(T)];
        }

        public int Of<T>(T styleProp)
        {
            return _store[styleProp.GetType()];
        }

        public int Of(System.Type type)
        {
            return _store[type];
        }

        public bool TryGetOrderingOf<T>(T styleProp, out int index)
        {
            return _store.TryGetValue(styleProp.GetType(), out index);
        }

        public IEnumerator<KeyValuePair<System.Type, int>> GetEnumerator()
        {
            return _store.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public Ordering()
        {
            _store = new Dictionary<System.Type, int>();
        }
    }

    public abstract class SequenceElement
    {
        public XName Name { get; }
        protected readonly Dictionary<XName, IReadOnlyXAttribute> Attributes;
        protected readonly Dictionary<XName, IReadOnlyXElement> Children;

        protected SequenceElement(XName name, Dictionary<XName, IReadOnlyXAttribute> attributes, Dictionary<XName, IReadOnlyXElement> children)
        {
            Name = name;
            Attributes = attributes;
            Children = children;
        }

        public virtual XElement ToXElement()
        {
            // Attributes and children go in dictionary enumeration order, and the result of
            // SortElementsInWmlOrder is what gets returned.
            var element = new XElement(Name, Attributes.Values.ToArray(), Children.Values.ToArray());

            return element.SortElementsInWmlOrder();
        }

        protected static string? GetVal(IReadOnlyXElement? element)
        {
            // Returns null when the element or its w:val attribute is missing.
            return element?.Attribute(XNames.W.val)?.Value;
        }
    }
}
