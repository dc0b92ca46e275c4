using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Html.Model.Elements
{
    /// <summary>
    /// Holds the style apart from the other attributes and yields "style" first when enumerated.
    /// The dictionary is created lazily on the first non-null value that is set.
    /// </summary>
    public class Attributes : IEnumerable<KeyValuePair<string, string>>
    {
        /// <summary>
        /// The style attribute of the HTML element.
        /// </summary>
        [MaybeNull]
        private Style _style;

        /// <summary>
        /// A copy of all other attributes on the HTML element being parsed.
        /// </summary>
        [MaybeNull]
        private Dictionary<string, string> _otherAttributes;

        private static readonly char[] s_classNameDelimiters = {' '};

        [MaybeNull]
        public Style Style
        {
            get => _style;
            set => _style = value;
        }

        private Attributes(Style style, Dictionary<string, string> otherAttributes)
        {
            Style = style;
            _otherAttributes = otherAttributes;
        }

        public Attributes()
        {
            Style = new Style();
        }

        /// <summary>
        /// An empty style is not counted, so a freshly constructed instance has a count of zero.
        /// </summary>
        public int Count => (Style.HasValue ? 1 : 0) + (_otherAttributes?.Count ?? 0);

        public Attributes Clone()
        {
            // The style and the dictionary are copied, so editing the clone leaves this instance
            // unchanged.
            Style clonedStyle = Style.Clone();
            Dictionary<string, string> clonedOtherAttributes = _otherAttributes?.Copy();
            return new Attributes(clonedStyle, clonedOtherAttributes);
        }

        public Attributes Merge(Attributes other)
        {
            Style mergedStyle = Style.Merge(other.Style);
            // The class attribute lives in this dictionary, so the merged result already holds
            // other's class names. Adding this instance's names afterwards deduplicates them, so
            // both sets survive.
            Dictionary<string, string> mergedOtherAttributes = _otherAttributes.Merge(other._otherAttributes, true);
            Attributes result = new Attributes(mergedStyle, mergedOtherAttributes);

            if (!ClassNames.IsNullOrEmpty())
            {
                result.AddClassName(ClassNames);
            }

            return result;
        }

        /// <summary>
        /// Removes an attribute.
        /// </summary>
        /// <param name="name">The name of the attribute to remove.</param>
        public void Remove(string name)
        {
            // Removing "style" swaps in an empty Style instead of null, which keeps Style.HasValue
            // and the indexer usable.
            if (name == "style")
            {
                Style = new Style();
                return;
            }

            _otherAttributes?.Remove(name);
        }

        /// <summary>
        /// Gets or sets the value of an attribute.
        /// </summary>
        /// <param name="name">The name of the attribute to store or retrieve</param>
        [MaybeNull]
        public string this[string name]
        {
            // Other attributes answer null when the dictionary was never created.
            get => name == "style" ? Style.StyleString : _otherAttributes?.GetValueOrDefault(name);
            set
            {
                if (name == "style")
                {
                    Style = Style.FromStyleString(value);
                    return;
                }

                // Assigning null removes the attribute rather than storing a null value.
                if (value == null)
                {
                    _otherAttributes?.Remove(name);
                    return;
                }

                _otherAttributes ??= new Dictionary<string, string>();
                _otherAttributes[name] = value.AssertNotNull();
            }
        }

        /// <summary>
        /// The collection of CSS class names used on this element.
        /// </summary>
        [MaybeNull]
        public string ClassNames => this["class"];

        /// <summary>
        /// Adds one or more CSS class names to this element.
        /// </summary>
        /// <param name="newNames">The names to add.</param>
        public void AddClassName(string newNames)
        {
            // Only names that are not already present are appended, in order. The attribute is
            // rewritten only when something was added, so a duplicate-only call leaves it
            // untouched.
            if (newNames.IsNullOrEmpty())
            {
                return;
            }

            List<string> classNames = ClassNames?.Split(s_classNameDelimiters, StringSplitOptions.RemoveEmptyEntries).ToList() ??
                                      new List<string>();

            bool changed = false;

            foreach (string newName in newNames.Split(s_classNameDelimiters, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!classNames.Contains(newName))
                {
                    classNames.Add(newName);
                    changed = true;
                }
            }

            if (changed)
            {
                this["class"] = classNames.StringJoin(" ");
            }
        }

        /// <summary>
        /// Passing null removes the class attribute altogether.
        /// </summary>
        public void ReplaceClassNames([MaybeNull] string newNames)
        {
            this["class"] = newNames;
        }

        /// <summary>
        /// Removes one or more CSS class names from this element.
        /// </summary>
        /// <param name="name">The name to remove.</param>
        public bool RemoveClassName(string name)
        {
            if (ClassNames == null)
            {
                return false;
            }

            List<string> classNames =
                ClassNames.Split(s_classNameDelimiters, StringSplitOptions.RemoveEmptyEntries).ToList();

            bool removed = classNames.Remove(name);
            // The attribute is always rewritten, so repeated spaces become single ones even when
            // nothing was removed. Removing the last name leaves an empty class attribute rather
            // than deleting it.
            this["class"] = classNames.StringJoin(" ");
            return removed;
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            if (Style.HasValue)
            {
                yield return new KeyValuePair<string, string>("style", Style.StyleString);
            }

            if (_otherAttributes != null)
            {
                foreach (KeyValuePair<string, string> entry in _otherAttributes)
                {
                    yield return entry;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
