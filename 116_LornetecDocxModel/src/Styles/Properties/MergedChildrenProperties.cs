/*
 * Declares immutable style property types that read themselves from WordprocessingML elements and
 * write themselves back with ToXElement. They also provide value equality, hashing, text output,
 * copying and deconstruction. TabStop is a standalone sealed class collected inside Tabs, while
 * Tabs, NumPr and the four abstract bases derive from StyleProperty and chain their equality,
 * hashing and PrintMembers to it. Tabs and NumPr combine two instances through Merge, and the
 * argument's data takes precedence. CtString, CtOnOff, CtDecimal and EnumValueProperty<T> throw
 * from Merge, and Aliases is a concrete CtString for w:aliases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties
{
    /// <summary>
    /// A sealed class with value semantics: Equals, GetHashCode, == and ToString all work over the
    /// same three fields, so two stops built from equal values compare equal.
    /// </summary>
    public sealed class TabStop : IEquatable<TabStop>
    {
        /// <summary>
        /// The backing fields are readonly. The init accessors below can set them only during
        /// construction or in an object initializer.
        /// </summary>
        private readonly TabJustification _value;
        private readonly TabLeader? _leader;
        private readonly Int32 _pos;

        public TabStop(TabJustification Value, TabLeader? Leader, Int32 Pos)
        {
            _value = Value;
            _leader = Leader;
            _pos = Pos;
        }

        /// <summary>
        /// Compared in Equals and mixed into the hash. Because the class is sealed, it is always
        /// typeof(TabStop).
        /// </summary>
        private System.Type EqualityContract
        {
            get
            {
                return typeof(TabStop);
            }
        }

        /// <inheritdoc cref="OpenXml2.post_2016.TabStop.Value"/>
        public TabJustification Value
        {
            get
            {
                return _value;
            }
            init
            {
                _value = value;
            }
        }

        /// <inheritdoc cref="OpenXml2.post_2016.TabStop.Leader"/>
        public TabLeader? Leader
        {
            get
            {
                return _leader;
            }
            init
            {
                _leader = value;
            }
        }

        /// <inheritdoc cref="OpenXml2.post_2016.TabStop.Pos"/>
        public Int32 Pos
        {
            get
            {
                return _pos;
            }
            init
            {
                _pos = value;
            }
        }

        /// <summary>
        /// Creates an instance of this type from the given <paramref name="element"/>.
        /// </summary>
        public static TabStop From(IReadOnlyXElement element)
        {
            // Pos goes through AssertNotNull before ParseTwips. The leader goes through
            // ParseEnumOrNull, so it may end up null.
            return new TabStop(
                Value: Conversions.ParseEnum<TabJustification>(element.Attribute(XNames.W.val)),
                Leader: Conversions.ParseEnumOrNull<TabLeader>(element.Attribute(XNames.W.leader)),
                Pos: Conversions.ParseTwips(element.Attribute(XNames.W.pos).AssertNotNull())
            );
        }

        /// <summary>
        /// Emits a w:tab element whose attributes come from the three fields in the order val,
        /// leader, pos.
        /// </summary>
        public XElement ToXElement()
        {
            return new XElement(
                XNames.W.tab,
                Conversions.ToAttributeIfNotNull(XNames.W.val, Value),
                Conversions.ToAttributeIfNotNull(XNames.W.leader, Leader),
                Conversions.ToAttributeIfNotNull(XNames.W.pos, Pos)
            );
        }

        /// <summary>
        /// Produces text such as "TabStop { Value = Clear, Leader = , Pos = 720 }". PrintMembers
        /// always returns true, so the space before the closing brace is always added.
        /// </summary>
        public override String ToString()
        {
            var builder = new StringBuilder();
            builder.Append("TabStop");
            builder.Append(" { ");
            if (PrintMembers(builder))
            {
                builder.Append(' ');
            }
            builder.Append('}');
            return builder.ToString();
        }

        private Boolean PrintMembers(StringBuilder builder)
        {
            builder.Append("Value = ");
            builder.Append(Value.ToString());
            builder.Append(", Leader = ");
            // A null leader prints as empty text, because Nullable<T>.ToString returns an empty
            // string when there is no value.
            builder.Append(Leader.ToString());
            builder.Append(", Pos = ");
            builder.Append(Pos.ToString());
            return true;
        }

        /// <summary>
        /// Defined through ==, so the two operators cannot disagree.
        /// </summary>
        public static Boolean operator !=(TabStop? left, TabStop? right)
        {
            return !(left == right);
        }

        public static Boolean operator ==(TabStop? left, TabStop? right)
        {
            // The same reference, including both being null, is equal. Otherwise a null left
            // operand gives false and a non-null one defers to Equals(TabStop).
            return (Object?)left == right || (Object?)left != null && left.Equals(right);
        }

        public override Int32 GetHashCode()
        {
            // Starts from the hash of EqualityContract. For each field in turn, it multiplies the
            // running value by -1521134295 and adds that field's hash, so equal stops hash alike
            // and the order of the fields affects the result.
            return (((EqualityComparer<System.Type>.Default.GetHashCode(EqualityContract) * -1521134295) + EqualityComparer<TabJustification>.Default.GetHashCode(_value)) * -1521134295 + EqualityComparer<TabLeader?>.Default.GetHashCode(_leader)) * -1521134295 + EqualityComparer<Int32>.Default.GetHashCode(_pos);
        }

        public override Boolean Equals(Object? obj)
        {
            // Any object that is not a TabStop becomes null through as, and Equals(TabStop) treats
            // null as unequal.
            return Equals(obj as TabStop);
        }

        public Boolean Equals(TabStop? other)
        {
            // Reference identity returns early. Otherwise other must be non-null, share the same
            // EqualityContract and match on justification, leader and position.
            return (Object?)this == other || ((Object?)other != null && EqualityContract == other.EqualityContract && EqualityComparer<TabJustification>.Default.Equals(_value, other._value) && EqualityComparer<TabLeader?>.Default.Equals(_leader, other._leader) && EqualityComparer<Int32>.Default.Equals(_pos, other._pos));
        }

        /// <summary>
        /// Returns a new instance with the same field values, built through the private copy
        /// constructor.
        /// </summary>
        public TabStop Clone()
        {
            return new TabStop(this);
        }

        private TabStop(TabStop original)
        {
            _value = original._value;
            _leader = original._leader;
            _pos = original._pos;
        }

        public void Deconstruct(out TabJustification Value, out TabLeader? Leader, out Int32 Pos)
        {
            Value = this.Value;
            Leader = this.Leader;
            Pos = this.Pos;
        }
    }

    /// <summary>
    /// Specifies a set of tab stops specific to a given style that shall override tab stops specified
    /// at a numbering level if both are specified.
    /// </summary>
    public sealed partial record Tabs : StyleProperty, IEquatable<Tabs>
    {
        /// <summary>
        /// Builds the property for XNames.W.tabs.
        /// </summary>
        public Tabs(ImmutableList<TabStop> Values)
            : base(XNames.W.tabs)
        {
            this.Values = Values;
        }

        /// <summary>
        /// Backing store for Values. The copy constructor assigns the same list reference rather
        /// than building a new list.
        /// </summary>
        private readonly ImmutableList<TabStop> _values;

        protected override System.Type EqualityContract
        {
            get
            {
                return typeof(Tabs);
            }
        }

        /// <summary>
        /// A collection of individual tab stop definitions.
        /// </summary>
        public ImmutableList<TabStop> Values
        {
            get
            {
                return _values;
            }
            init
            {
                _values = value;
            }
        }

        /// <summary>
        /// Creates an instance of this type from the given <paramref name="element"/>.
        /// </summary>
        public static Tabs From(IReadOnlyXElement element)
        {
            // Reads only w:tab children, in document order, each through TabStop.From. A w:tabs
            // element without such children gives an empty list.
            return new Tabs(new ImmutableList<TabStop>(element.Elements(XNames.W.tab).
                Select(TabStop.From)));
        }

        /// <summary>
        /// Generates the XML representation of this property.
        /// </summary>
        public override XElement ToXElement()
        {
            // ToArray hands all child elements to the XElement constructor at once, in the order
            // of Values.
            return new XElement(XName,
                Values.Select(t => t.ToXElement()).ToArray());
        }

        /// <inheritdoc />
        internal override StyleProperty Merge(StyleProperty other)
        {
            // The cast throws InvalidCastException when other is a different StyleProperty type,
            // so both operands must be Tabs.
            return MergeWith((Tabs)other);
        }

        /// <summary>
        /// Precedence comes from order. The argument's stops are placed before this instance's,
        /// GroupBy keeps groups and their members in order of first appearance, and First picks a's
        /// stop for any position both lists share.
        /// </summary>
        private Tabs MergeWith(Tabs a)
        {
            // The tuple key sorts lexicographically, so every Clear stop (key 0) comes before
            // every other stop (key 1), and each part is ordered by Pos. Example: this has a
            // non-clear stop at 720; a has Clear at 720 and a non-clear stop at 360. Grouping
            // keeps a's Clear at 720 and the stop at 360, and sorting puts Clear at 720 before the
            // stop at 360.
            return new Tabs(Values: new ImmutableList<TabStop>(
                a.Values.Concat(Values).GroupBy(
                    tab => tab.Pos,
                    tab => tab
                ).Select(g => g.First()).OrderBy(tab => (tab.Value != TabJustification.Clear ? 1 : 0, tab.Pos))));
        }

        /// <summary>
        /// Writes the record name, then the base members and Values, between braces.
        /// </summary>
        public override String ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("Tabs");
            builder.Append(" { ");
            if (PrintMembers(builder))
            {
                builder.Append(' ');
            }
            builder.Append('}');
            return builder.ToString();
        }

        protected override Boolean PrintMembers(StringBuilder builder)
        {
            if (base.PrintMembers(builder))
            {
                builder.Append(", ");
            }
            builder.Append("Values = ");
            // Appends the list through its own ToString, so the text depends on how ImmutableList
            // formats itself.
            builder.Append(Values);
            return true;
        }

        public override Int32 GetHashCode()
        {
            // Combines the base hash with the list's hash using the same multiply-and-add step as
            // the other records here. Whether lists with equal contents hash alike depends on
            // ImmutableList's own GetHashCode.
            return base.GetHashCode() * -1521134295 + EqualityComparer<ImmutableList<TabStop>>.Default.GetHashCode(_values);
        }

        public Boolean Equals(Tabs? other)
        {
            // Equal only when the base part matches and EqualityComparer treats the two lists as
            // equal, which follows ImmutableList's Equals.
            return (Object?)this == other || (base.Equals(other) && EqualityComparer<ImmutableList<TabStop>>.Default.Equals(_values, other._values));
        }

        private Tabs(Tabs original) : base(original)
        {
            _values = original._values;
        }

        public void Deconstruct(out ImmutableList<TabStop> Values)
        {
            Values = this.Values;
        }
    }

    /// <summary>
    /// Specifies how the current paragraph, table, or numbering level applies any additional numbering
    /// associated with the parent numbering definition which it references, based on its numbering properties.
    /// </summary>
    public sealed partial record NumPr : StyleProperty, IEquatable<NumPr>
    {
        /// <summary>
        /// Builds the property for XNames.W.numPr.
        /// </summary>
        public NumPr(NumId? NumId, Int32? ILvl)
            : base(XNames.W.numPr)
        {
            this.NumId = NumId;
            this.ILvl = ILvl;
        }

        /// <summary>
        /// Both fields are nullable, so a missing numId or ilvl stays distinct from a present one.
        /// MergeWith relies on this.
        /// </summary>
        private readonly NumId? _numId;
        private readonly Int32? _iLvl;

        protected override System.Type EqualityContract
        {
            get
            {
                return typeof(NumPr);
            }
        }

        /// <summary>
        /// Specifies a reference to the <see cref="OpenXml2.post_2016.NumberingInstance"/>
        /// definition attached to the style in the numbering part that is to apply to the current paragraph.
        /// </summary>
        public NumId? NumId
        {
            get
            {
                return _numId;
            }
            init
            {
                _numId = value;
            }
        }

        /// <summary>
        /// Specifies the numbering level within the abstract numbering definition for this list to
        /// utilize for the current paragraph.
        /// </summary>
        public Int32? ILvl
        {
            get
            {
                return _iLvl;
            }
            init
            {
                _iLvl = value;
            }
        }

        /// <summary>
        /// Creates an instance of this type from the given <paramref name="element"/>.
        /// </summary>
        public static NumPr From(IReadOnlyXElement element)
        {
            // FromCtString receives the w:numId child, which may be absent. NumId.From is called
            // only for a non-null string.
            var numIdString = Conversions.FromCtString(element.Element(XNames.W.numId));
            return new NumPr(
                NumId: numIdString is not null ? NumId.From(numIdString) : null,
                ILvl: Conversions.ParseIntOrNull(element.Element(XNames.W.ilvl)?.Attribute(XNames.W.val))
            );
        }

        /// <inheritdoc cref="StyleProperty.ToXElement"/>
        public override XElement ToXElement()
        {
            // ilvl is written before numId, and each child goes through ToValElementIfNotNull with
            // its nullable value.
            return new XElement(XName,
                Conversions.ToValElementIfNotNull(XNames.W.ilvl, ILvl),
                Conversions.ToValElementIfNotNull(XNames.W.numId, NumId));
        }

        /// <inheritdoc />
        internal override StyleProperty Merge(StyleProperty other)
        {
            // Throws InvalidCastException when other is a different StyleProperty type.
            return MergeWith((NumPr)other);
        }

        /// <summary>
        /// The fields merge independently: a value from a wins, and a null in a falls back to this
        /// instance. Example: this (NumId 3, ILvl 1) merged with a (NumId null, ILvl 0) gives NumId
        /// 3, ILvl 0. ILvl 0 wins because it is a value, not null.
        /// </summary>
        private NumPr MergeWith(NumPr a)
        {
            return new NumPr(
                NumId: a.NumId ?? NumId,
                ILvl: a.ILvl ?? ILvl);
        }

        public override String ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("NumPr");
            builder.Append(" { ");
            if (PrintMembers(builder))
            {
                builder.Append(' ');
            }
            builder.Append('}');
            return builder.ToString();
        }

        protected override Boolean PrintMembers(StringBuilder builder)
        {
            if (base.PrintMembers(builder))
            {
                builder.Append(", ");
            }
            builder.Append("NumId = ");
            // Goes through Append(object), which writes nothing for null.
            builder.Append(NumId);
            builder.Append(", ILvl = ");
            // A null level prints as empty text.
            builder.Append(ILvl.ToString());
            return true;
        }

        public override Int32 GetHashCode()
        {
            // Folds NumId and then ILvl into the base hash, multiplying by -1521134295 before each
            // addition.
            return (base.GetHashCode() * -1521134295 + EqualityComparer<NumId?>.Default.GetHashCode(_numId)) * -1521134295 + EqualityComparer<Int32?>.Default.GetHashCode(_iLvl);
        }

        public Boolean Equals(NumPr? other)
        {
            // Requires equal base state and both fields equal. Two nulls count as equal through
            // EqualityComparer.
            return (Object?)this == other || (base.Equals(other) && EqualityComparer<NumId?>.Default.Equals(_numId, other._numId) && EqualityComparer<Int32?>.Default.Equals(_iLvl, other._iLvl));
        }

        /// <summary>
        /// Copies both fields after base(original) copies the StyleProperty state.
        /// </summary>
        private NumPr(NumPr original) : base(original)
        {
            _numId = original._numId;
            _iLvl = original._iLvl;
        }

        public void Deconstruct(out NumId? NumId, out Int32? ILvl)
        {
            NumId = this.NumId;
            ILvl = this.ILvl;
        }
    }

    /// <summary>
    /// Represents a <see cref="OpenXml2.post_2016.ST_String"/> (backed by a <c>CT_String</c>).
    /// </summary>
    public abstract record CtString : StyleProperty, IEquatable<CtString>
    {
        /// <summary>
        /// Holds the string that ToXElement passes to Conversions.ToCtString. It is set once, in a
        /// constructor or an init accessor.
        /// </summary>
        private readonly String _value;

        protected CtString(XName XName, String Value) : base(XName)
        {
            _value = Value;
        }

        /// <summary>
        /// Returns typeof(CtString) for any derived record that does not override it. Aliases
        /// overrides it with its own type.
        /// </summary>
        protected override System.Type EqualityContract
        {
            get
            {
                return typeof(CtString);
            }
        }

        public String Value
        {
            get
            {
                return _value;
            }
            init
            {
                _value = value;
            }
        }

        public override XElement ToXElement()
        {
            return Conversions.ToCtString(XName, Value);
        }

        /// <inheritdoc />
        /// <remarks><see cref="CtString"/>-derived types don't need to be merged.</remarks>
        internal override StyleProperty Merge(StyleProperty other)
        {
            // Throws on every call, so CtString-derived properties must be kept out of any path
            // that merges properties.
            throw new NotImplementedException();
        }

        public override String ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("CtString");
            builder.Append(" { ");
            if (PrintMembers(builder))
            {
                builder.Append(' ');
            }
            builder.Append('}');
            return builder.ToString();
        }

        protected override Boolean PrintMembers(StringBuilder builder)
        {
            if (base.PrintMembers(builder))
            {
                builder.Append(", ");
            }
            builder.Append("Value = ");
            // A null Value appends nothing, because StringBuilder.Append(string) ignores null.
            builder.Append(Value);
            return true;
        }

        public override Int32 GetHashCode()
        {
            return base.GetHashCode() * -1521134295 + EqualityComparer<String>.Default.GetHashCode(_value);
        }

        /// <summary>
        /// Virtual so that derived records can extend it. The string comparison uses
        /// EqualityComparer&lt;String&gt;.Default, which is ordinal.
        /// </summary>
        public virtual Boolean Equals(CtString? other)
        {
            return (Object?)this == other || (base.Equals(other) && EqualityComparer<String>.Default.Equals(_value, other._value));
        }

        protected CtString(CtString original) : base(original)
        {
            _value = original._value;
        }

        public void Deconstruct(out XName XName, out String Value)
        {
            XName = this.XName;
            Value = this.Value;
        }
    }

    /// <summary>
    /// Represents a <see cref="OpenXml2.post_2016.OnOffDefault"/> or <see cref="OpenXml2.post_2016.OnOffDefaultTrue"/> (backed by a <c>CT_OnOff</c>)
    /// </summary>
    public abstract record CtOnOff : StyleProperty, IEquatable<CtOnOff>
    {
        /// <summary>
        /// The on/off flag handed to Conversions.ToCtOnOff when writing.
        /// </summary>
        private readonly Boolean _value;

        protected CtOnOff(XName XName, Boolean Value) : base(XName)
        {
            _value = Value;
        }

        protected override System.Type EqualityContract
        {
            get
            {
                return typeof(CtOnOff);
            }
        }

        /// <inheritdoc cref="OpenXml2.post_2016.OnOff.Value"/>
        public Boolean Value
        {
            get
            {
                return _value;
            }
            init
            {
                _value = value;
            }
        }

        public override XElement ToXElement()
        {
            // How the flag is serialized, including whether a false value is written at all, is
            // left to ToCtOnOff.
            return Conversions.ToCtOnOff(XName, Value);
        }

        /// <inheritdoc />
        /// <remarks><see cref="CtOnOff"/>-derived types don't need to be merged.</remarks>
        internal override StyleProperty Merge(StyleProperty other)
        {
            // Throws on every call, like the other single-value bases here.
            throw new NotImplementedException();
        }

        public override String ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("CtOnOff");
            builder.Append(" { ");
            if (PrintMembers(builder))
            {
                builder.Append(' ');
            }
            builder.Append('}');
            return builder.ToString();
        }

        /// <summary>
        /// Appends Value as True or False after any base members.
        /// </summary>
        protected override Boolean PrintMembers(StringBuilder builder)
        {
            if (base.PrintMembers(builder))
            {
                builder.Append(", ");
            }
            builder.Append("Value = ");
            builder.Append(Value.ToString());
            return true;
        }

        public override Int32 GetHashCode()
        {
            return base.GetHashCode() * -1521134295 + EqualityComparer<Boolean>.Default.GetHashCode(_value);
        }

        public virtual Boolean Equals(CtOnOff? other)
        {
            return (Object?)this == other || (base.Equals(other) && EqualityComparer<Boolean>.Default.Equals(_value, other._value));
        }

        protected CtOnOff(CtOnOff original) : base(original)
        {
            _value = original._value;
        }

        public void Deconstruct(out XName XName, out Boolean Value)
        {
            XName = this.XName;
            Value = this.Value;
        }
    }

    /// <summary>
    /// Represents a <c>CT_DecimalNumber</c>.
    /// </summary>
    public abstract record CtDecimal : StyleProperty, IEquatable<CtDecimal>
    {
        /// <summary>
        /// The number written as w:val. Unlike CtString and CtOnOff, ToXElement builds the element
        /// itself rather than through a dedicated Conversions helper.
        /// </summary>
        private readonly Int32 _value;

        protected CtDecimal(XName XName, Int32 Value) : base(XName)
        {
            _value = Value;
        }

        protected override System.Type EqualityContract
        {
            get
            {
                return typeof(CtDecimal);
            }
        }

        /// <summary>
        /// Decimal number value.
        /// </summary>
        public Int32 Value
        {
            get
            {
                return _value;
            }
            init
            {
                _value = value;
            }
        }

        public override XElement ToXElement()
        {
            return new XElement(XName,
                Conversions.ToAttributeIfNotNull(XNames.W.val, Value));
        }

        /// <inheritdoc />
        internal override StyleProperty Merge(StyleProperty other)
        {
            // Throws on every call, so CtDecimal subclasses have no merge behaviour.
            throw new NotImplementedException();
        }

        public override String ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("CtDecimal");
            builder.Append(" { ");
            if (PrintMembers(builder))
            {
                builder.Append(' ');
            }
            builder.Append('}');
            return builder.ToString();
        }

        protected override Boolean PrintMembers(StringBuilder builder)
        {
            if (base.PrintMembers(builder))
            {
                builder.Append(", ");
            }
            builder.Append("Value = ");
            builder.Append(Value.ToString());
            return true;
        }

        public override Int32 GetHashCode()
        {
            return base.GetHashCode() * -1521134295 + EqualityComparer<Int32>.Default.GetHashCode(_value);
        }

        public virtual Boolean Equals(CtDecimal? other)
        {
            return (Object?)this == other || (base.Equals(other) && EqualityComparer<Int32>.Default.Equals(_value, other._value));
        }

        protected CtDecimal(CtDecimal original) : base(original)
        {
            _value = original._value;
        }

        public void Deconstruct(out XName XName, out Int32 Value)
        {
            XName = this.XName;
            Value = this.Value;
        }
    }

    /// <summary>
    /// <para>
    /// Represents a <c>CT_EnumValueProperty</c>
    /// </para>
    /// </summary>
    public abstract record EnumValueProperty<T> : StyleProperty, IEquatable<EnumValueProperty<T>> where T : struct
    {
        /// <summary>
        /// T is constrained to struct, so Value always holds a value and is never null.
        /// </summary>
        private readonly T _value;

        protected EnumValueProperty(XName XName, T Value) : base(XName)
        {
            _value = Value;
        }

        protected override System.Type EqualityContract
        {
            get
            {
                // typeof(EnumValueProperty<T>) is a distinct type for each T, so instances with
                // different T never share a contract.
                return typeof(EnumValueProperty<T>);
            }
        }

        /// <summary>
        /// Value
        /// </summary>
        public T Value
        {
            get
            {
                return _value;
            }
            init
            {
                _value = value;
            }
        }

        public override XElement ToXElement()
        {
            // Writes Value as the w:val attribute of an element named by XName.
            return new XElement(XName, Conversions.ToAttributeIfNotNull(XNames.W.val, Value));
        }

        /// <inheritdoc />
        internal override StyleProperty Merge(StyleProperty other)
        {
            // Throws on every call, as do the other single-value bases.
            throw new NotImplementedException();
        }

        public override String ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("EnumValueProperty");
            builder.Append(" { ");
            if (PrintMembers(builder))
            {
                builder.Append(' ');
            }
            builder.Append('}');
            return builder.ToString();
        }

        protected override Boolean PrintMembers(StringBuilder builder)
        {
            if (base.PrintMembers(builder))
            {
                builder.Append(", ");
            }
            builder.Append("Value = ");
            builder.Append(Value.ToString());
            return true;
        }

        public override Int32 GetHashCode()
        {
            // Hashes Value with EqualityComparer<T>.Default before combining it with the base
            // hash.
            return base.GetHashCode() * -1521134295 + EqualityComparer<T>.Default.GetHashCode(_value);
        }

        public virtual Boolean Equals(EnumValueProperty<T>? other)
        {
            return (Object?)this == other || (base.Equals(other) && EqualityComparer<T>.Default.Equals(_value, other._value));
        }

        protected EnumValueProperty(EnumValueProperty<T> original) : base(original)
        {
            _value = original._value;
        }

        public void Deconstruct(out XName XName, out T Value)
        {
            XName = this.XName;
            Value = this.Value;
        }
    }

    /// <summary>
    /// Specifies an alternate name or description for the current style.
    /// </summary>
    /// <remarks>
    /// The intended usage is that a style processing application would display the
    /// <see cref="Value"/> value in any style lists or dialogs in place of the <see cref="Style.StyleId"/>.
    /// </remarks>
    public sealed partial record Aliases : CtString, IEquatable<Aliases>
    {
        /// <summary>
        /// Builds the property for XNames.W.aliases.
        /// </summary>
        public Aliases(String Value)
            : base(XNames.W.aliases, Value)
        {
        }

        /// <summary>
        /// Gives Aliases its own equality contract instead of inheriting typeof(CtString).
        /// </summary>
        protected override System.Type EqualityContract
        {
            get
            {
                return typeof(Aliases);
            }
        }

        /// <summary>
        /// Creates an instance of this type from the given <paramref name="element"/>.
        /// </summary>
        public static Aliases From(IReadOnlyXElement element)
        {
            // The ! only silences the nullable warning. Whatever FromCtString returns, null
            // included, is passed to the constructor as it is.
            return new Aliases(Conversions.FromCtString(element)!);
        }

        public override String ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("Aliases");
            builder.Append(" { ");
            if (PrintMembers(builder))
            {
                builder.Append(' ');
            }
            builder.Append('}');
            return builder.ToString();
        }

        protected override Boolean PrintMembers(StringBuilder builder)
        {
            // Adds no members of its own, so the text is whatever CtString prints.
            return base.PrintMembers(builder);
        }

        public override Int32 GetHashCode()
        {
            // There are no extra fields, so the hash is the CtString hash.
            return base.GetHashCode();
        }

        public Boolean Equals(Aliases? other)
        {
            // Relies entirely on CtString.Equals for the field comparison.
            return (Object?)this == other || base.Equals(other);
        }

        private Aliases(Aliases original) : base(original)
        {
        }

        /// <summary>
        /// Unlike the inherited two-value Deconstruct, this overload yields only the string,
        /// because the element name is always w:aliases.
        /// </summary>
        public void Deconstruct(out String Value)
        {
            Value = this.Value;
        }
    }
}
