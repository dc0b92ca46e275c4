/*
 * Process-wide list identifier taken from a static counter. Equality and hashing compare only the
 * stored number.
 */
using System.Collections.Generic;
using System.Threading;

namespace Lornetec.Html.Model.Elements
{
    public readonly struct ListId : System.IEquatable<ListId>
    {
        private static long current;
        private readonly long value;
        private ListId(long value) => this.value = value;

        /// <summary>
        /// Interlocked.Increment gives concurrent callers distinct values, and the first minted id
        /// is 1. A default ListId holds 0, so it never equals one minted here.
        /// </summary>
        public static ListId Mint() => new ListId(Interlocked.Increment(ref current));

        /// <summary>
        /// Reuses the list id of a paragraph parent that already has one. Any other parent, or a
        /// paragraph without an id, gets a newly minted id.
        /// </summary>
        public static ListId ForTreeOf(HtmlContainer targetParent) =>
            targetParent is HtmlParagraph paragraph && paragraph.ListId is { } listId
            ? listId
            : Mint();

        public override string ToString() => $"list-{value}";

        public static bool operator !=(ListId left, ListId right) => !(left == right);

        public static bool operator ==(ListId left, ListId right) => left.Equals(right);

        public override int GetHashCode() => EqualityComparer<long>.Default.GetHashCode(value);

        public override bool Equals(object obj) => obj is ListId id && Equals(id);

        public bool Equals(ListId other) => EqualityComparer<long>.Default.Equals(value, other.value);
    }
}
