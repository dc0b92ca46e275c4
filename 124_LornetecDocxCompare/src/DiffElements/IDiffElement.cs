using System;
using System.Collections.Generic;
using Lornetec.Docx.Compare.State;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.DiffElements {
    /// <summary>
    ///     Describes the kind/type of change that has been encountered.
    ///     ChangeTypes tell you how you should treat the text you find between
    ///     them.
    ///     For Match, Delete, and Insert it's as you would expect.
    ///     Cut means that this text has been moved from this location but will
    ///     be associated with a Paste elsewhere.
    ///     Paste means that this text has been moved to this location but is
    ///     associated with a Cut elsewhere.
    ///     DeleteAsMatch means that this text has been cut from its original
    ///     location and necessarily deleted but it should be displayed
    ///     as if it were a matched string. This is usually the case when an
    ///     entire paragraph is deleted (in which case it will be
    ///     DeleteAsMatch). It differs from a standard Delete in that
    ///     it doesn't get any special deletion formatting associated with
    ///     it.  Its source is from input 1.
    ///     DeleteAsNull means that this text has been inserted and is
    ///     associated with a cut (marked as DeleteAsMatch). The
    ///     text should simply be ignored when building results.
    ///     InsertAsMatch is similar to DeleteAsMatch.
    /// </summary>
    public enum ChangeType {
        /// <summary>
        /// The values are serialized by name only where a converter is attached; this enum has
        /// none, so any reordering changes the numeric value of each member.
        /// </summary>
        Match,
        Delete,
        Insert,
        Cut,
        Paste,
        DeleteAsMatch,
        /// <summary>
        /// Pairs with DeleteAsMatch, so filtering out DeleteAsNull text keeps the moved content
        /// from showing twice.
        /// </summary>
        DeleteAsNull,
        InsertAsMatch,
        /// <summary>
        /// Used where a change kind does not apply rather than leaving the value unset.
        /// </summary>
        NotApplicable
    }

    /// <summary>
    /// Children is never null, so callers can iterate it without a check, while either parent may
    /// be null depending on the side the change came from.
    /// </summary>
    internal interface IDiffElement {
        /// <summary>
        ///     The type of change that has occured.
        /// </summary>
        ChangeType ChangeType { get; }

        /// <summary>
        ///     A collection of children that represent significant structure
        ///     relating to the diff, or empty (rather than null) where there are none.
        /// </summary>
        IReadOnlyCollection<IDiffElement> Children { get; }

        /// <summary>
        ///     The parent in the left document or null where there is none (eg an insert).
        /// </summary>
        IReadOnlyXElement LeftParent { get; }

        /// <summary>
        ///     The parent in the right document or null where there is none (eg a delete).
        /// </summary>
        IReadOnlyXElement RightParent { get; }

        /// <summary>
        ///     Creates equivalent XML representing the comparison for the given inputs.
        /// </summary>
        /// <returns>Converted XML as a standard format XML element.</returns>
        IEnumerable<XElement> ToXElements(ComparisonState state);

        /// <summary>
        ///     Prints a simple "debug" representation of the diff.
        /// </summary>
        string ToSimpleString();
    }

    /// <summary>
    /// Flags, so Left | Right (3) marks a paragraph present in both documents and None (0) marks
    /// neither.
    /// </summary>
    [Flags]
    internal enum ParagraphSide {
        None = 0,
        Left = 1,
        Right = 2
    }
}
