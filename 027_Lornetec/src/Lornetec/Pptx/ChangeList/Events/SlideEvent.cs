using System.Text;
using Lornetec.Docx.ChangeList.Models.Primitives;
using Aspose.Slides;
using Aspose.Slides.Charts;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Pptx.ChangeList.Events;

/// <summary><para>
/// Marks a slide-related change.
/// </para></summary>
public abstract record SlideEvent : EditEvent {

	readonly Revision change;
	/// <summary>
	/// Cached on first read of Origin, and Rect likewise. Equality and hashing read Origin and
	/// Rect through their properties, while the copy constructor copies these fields directly.
	/// </summary>
	Point? origin;
	Rectangle? rect;

	/// <summary>
	/// Create a new <see cref="SlideEvent"/> event.
	/// </summary>
	/// <param name="Change"></param>
	protected SlideEvent(Revision Change) {
		// Origin and Rect are not computed here. They are calculated lazily on first access.
		this.change = Change;
	}

	/// <summary>
	/// What &quot;kind&quot; of change this event describes.
	/// </summary>
	public new Revision Change { get => this.change; init => this.change = value; }

	/// <summary>
	/// The very first point in the event.
	/// </summary>
	public Point Origin => this.origin ??= GetOrigin();

	/// <summary>
	/// The outside border of the event.
	/// </summary>
	public Rectangle Rect => this.rect ??= GetRect();

	/// <summary>
	/// Calculates the very first point in the event.
	/// </summary>
	/// <returns></returns>
	protected abstract Point GetOrigin();

	/// <summary>
	/// Calculates the outside border of the event.
	/// </summary>
	/// <returns></returns>
	protected abstract Rectangle GetRect();

	/// <summary>
	/// The text affected by the event, if any.
	/// </summary>
	public virtual string? Text => null;

	/// <summary>
	/// String representation of the event, for debugging.
	/// </summary>
	/// <returns></returns>
	public string Repr() => $"{GetType().Name}: {GetRect()}";

	/// <summary>
	/// Compare two slide events for sorting.
	/// </summary>
	/// <param name="other"></param>
	/// <returns></returns>
	public int CompareTo(SlideEvent other) {
		// Events sort by Origin first. Only when two origins compare equal does the top-left of
		// the bounding rectangle decide, so events sharing an anchor are ordered by where their
		// own area starts.
		if (Origin.CompareTo(other.Origin) is var x and not 0) {
			return x;
		}
		return Rect.TopLeft.CompareTo(other.Rect.TopLeft);
	}

	/// <inheritdoc />
	public override string ToString() {
		// Each record in this hierarchy overrides ToString with its own type name. Calling
		// base.ToString from a derived record would therefore print the wrong name.
		var builder = new StringBuilder();
		builder.Append("SlideEvent");
		builder.Append(" { ");
		if (PrintMembers(builder)) {
			builder.Append(' ');
		}
		builder.Append('}');
		return builder.ToString();
	}

	/// <inheritdoc />
	protected override bool PrintMembers(StringBuilder builder) {
		// The base writes its members first. When it reports that it wrote something, a separator
		// is added before this level's members.
		if (base.PrintMembers(builder)) {
			builder.Append(", ");
		}
		builder.Append("Change = ");
		builder.Append(this.Change.ToString());
		builder.Append(", Origin = ");
		builder.Append(this.Origin);
		builder.Append(", Rect = ");
		builder.Append(this.Rect);
		builder.Append(", Text = ");
		builder.Append(this.Text);
		// Always returns true, so derived records always prefix their own members with ", ".
		return true;
	}

	/// <inheritdoc />
	public override int GetHashCode() {
		var hash = base.GetHashCode();
		// Each field is folded in as hash * -1521134295 + the field's hash, starting from the base record's
		// hash. Under C#'s default unchecked arithmetic the multiplication wraps on overflow
		// instead of throwing. Derived records extend this chain in the same way, so every field
		// that takes part in Equals should appear here too.
		hash = ((hash * -1521134295) + EqualityComparer<Revision>.Default.GetHashCode(this.change));
		hash = ((hash * -1521134295) + EqualityComparer<Point?>.Default.GetHashCode(this.Origin));
		hash = ((hash * -1521134295) + EqualityComparer<Rectangle?>.Default.GetHashCode(this.Rect));
		return hash;
	}

	/// <inheritdoc />
	public virtual bool Equals(SlideEvent? other) {
		// Reference equality short-circuits first. Otherwise the base record, the change kind and
		// both computed values must all match.
		return ReferenceEquals(this, other) || 
			(
				base.Equals(other) &&
				EqualityComparer<Revision>.Default.Equals(this.change, other.change) &&
				EqualityComparer<Point?>.Default.Equals(this.Origin, other.Origin) &&
				EqualityComparer<Rectangle?>.Default.Equals(this.Rect, other.Rect)
			);
	}

	/// <inheritdoc />
	protected SlideEvent(SlideEvent original) : base(original!) {
		// Used by `with` expressions. The cached origin and rect are copied as well, so a copy
		// that changes Portion, Anchor, Table and so on through `with` keeps reporting the
		// original's Origin and Rect if they were already computed.
		this.change = original.change;
		this.origin = original.origin;
		this.rect = original.rect;
	}

	/// <inheritdoc />
	public new void Deconstruct(out Revision Change)
		=> Change = this.Change;

	/// <summary><para>
	/// Marks a change inside a <see cref="IParagraph"/>.
	/// </para></summary>
	public abstract record ParagraphEvent : SlideEvent {
		
		/// <inheritdoc />
		protected ParagraphEvent(Revision Change) : base(Change) { }
		
		/// <inheritdoc />
		public override string ToString() {
			var builder = new StringBuilder();
			builder.Append("ParagraphEvent");
			builder.Append(" { ");
			if (PrintMembers(builder)) {
				builder.Append(' ');
			}
			builder.Append('}');
			return builder.ToString();
		}

		/// <inheritdoc />
		protected override bool PrintMembers(StringBuilder builder) => base.PrintMembers(builder);
		
		/// <inheritdoc />
		public override int GetHashCode() => base.GetHashCode();
		
		/// <inheritdoc />
		public virtual bool Equals(ParagraphEvent? other)
			=> ReferenceEquals(this, other) || base.Equals(other);

		/// <inheritdoc />
		protected ParagraphEvent(ParagraphEvent original) : base(original) { }

		/// <inheritdoc />
		public new void Deconstruct(out Revision Change)
			=> Change = this.Change;
	}

	/// <summary><para>
	/// Marks a change inside a <see cref="IAutoShape"/> with a <see cref="IAutoShape.TextFrame"/>.
	/// </para></summary>
	public abstract record TextEvent : SlideEvent {

		/// <inheritdoc />
		protected TextEvent(Revision Change) : base(Change) { }

		/// <inheritdoc />
		public override string ToString() {
			var builder = new StringBuilder();
			builder.Append("TextEvent");
			builder.Append(" { ");
			if (PrintMembers(builder)) {
				builder.Append(' ');
			}
			builder.Append('}');
			return builder.ToString();
		}

		/// <inheritdoc />
		protected override bool PrintMembers(StringBuilder builder) => base.PrintMembers(builder);

		/// <inheritdoc />
		public override int GetHashCode() => base.GetHashCode();

		/// <inheritdoc />
		public virtual bool Equals(TextEvent? other)
			=> ReferenceEquals(this, other) || base.Equals(other);

		/// <inheritdoc />
		protected TextEvent(TextEvent original) : base(original) { }

		/// <inheritdoc />
		public new void Deconstruct(out Revision Change)
			=> Change = this.Change;
	}

	/// <summary><para>
	/// Marks a change in a <see cref="IPortion"/>'s text.
	/// </para></summary>
	public sealed record TextChange : TextEvent {

		/// <summary>
		/// Origin comes from the portion's anchor, while Rect and Text come from the portion
		/// itself.
		/// </summary>
		readonly PortionRef portion;

		/// <inheritdoc />
		public TextChange(PortionRef Portion, Revision Change) : base(Change)
			=> this.portion = Portion;

		/// <summary>
		/// The anchor and portion for this change.
		/// </summary>
		public PortionRef Portion { get => this.portion; init => this.portion = value; }

		/// <inheritdoc />
		protected override Point GetOrigin() => Portion.Anchor.GetOrigin();

		/// <inheritdoc />
		protected override Rectangle GetRect() => Portion.GetRect();

		/// <inheritdoc />
		public override string? Text => Portion.Portion.Text;

		/// <inheritdoc />
		public override string ToString() {
			var builder = new StringBuilder();
			builder.Append("TextChange");
			builder.Append(" { ");
			if (PrintMembers(builder)) {
				builder.Append(' ');
			}
			builder.Append('}');
			return builder.ToString();
		}

		/// <inheritdoc />
		protected override bool PrintMembers(StringBuilder builder) {
			if (base.PrintMembers(builder)) {
				builder.Append(", ");
			}
			builder.Append("Portion = ");
			builder.Append(this.Portion);
			return true;
		}

		/// <inheritdoc />
		public override int GetHashCode()
			=> (base.GetHashCode() * -1521134295) + EqualityComparer<PortionRef>.Default.GetHashCode(this.portion);

		/// <inheritdoc />
		public bool Equals(TextChange? other)
			=> ReferenceEquals(this, other) || (
				base.Equals(other) &&
				EqualityComparer<PortionRef>.Default.Equals(this.portion, other.portion)
			);

		TextChange(TextChange original) : base(original)
			=> this.portion = original.portion;

		/// <inheritdoc />
		public void Deconstruct(out PortionRef Portion, out Revision Change) {
			Portion = this.Portion;
			Change = this.Change;
		}
	}

	/// <summary><para>
	/// Marks a deletion and insertion in a <see cref="IPortion"/>'s text.
	/// </para></summary>
	public sealed record TextDelIns : TextEvent {

		readonly PortionRef del;
		readonly PortionRef ins;

		/// <inheritdoc />
		public TextDelIns(PortionRef Del, PortionRef Ins) : base(Revision.Replacement) {
			// The change kind is fixed to Revision.Replacement. The origin is taken from the
			// deleted portion's anchor, while the rectangle comes from the inserted portion.
			this.del = Del;
			this.ins = Ins;
		}

		/// <summary>
		/// The old text.
		/// </summary>
		public PortionRef Del { get => this.del; init => this.del = value; }

		/// <summary>
		/// The new text.
		/// </summary>
		public PortionRef Ins { get => this.ins; init => this.ins = value; }

		/// <inheritdoc />
		protected override Point GetOrigin() => Del.Anchor.GetOrigin();

		/// <inheritdoc />
		protected override Rectangle GetRect() => Ins.GetRect();

		/// <inheritdoc />
		public override string ToString() {
			var builder = new StringBuilder();
			builder.Append("TextDelIns");
			builder.Append(" { ");
			if (PrintMembers(builder)) {
				builder.Append(' ');
			}
			builder.Append('}');
			return builder.ToString();
		}

		/// <inheritdoc />
		protected override bool PrintMembers(StringBuilder builder) {
			if (base.PrintMembers(builder)) {
				builder.Append(", ");
			}
			builder.Append("Del = ");
			builder.Append(this.Del);
			builder.Append(", Ins = ");
			builder.Append(this.Ins);
			return true;
		}

		/// <inheritdoc />
		public override int GetHashCode() {
			var hash = base.GetHashCode();
			hash = ((hash * -1521134295) + EqualityComparer<PortionRef>.Default.GetHashCode(this.del));
			hash = ((hash * -1521134295) + EqualityComparer<PortionRef>.Default.GetHashCode(this.ins));
			return hash;
		}

		/// <inheritdoc />
		public bool Equals(TextDelIns? other)
			=> ReferenceEquals(this, other) || (
				base.Equals(other) &&
				EqualityComparer<PortionRef>.Default.Equals(this.del, other.del) &&
				EqualityComparer<PortionRef>.Default.Equals(this.ins, other.ins)
			);

		TextDelIns(TextDelIns original) : base(original)
		{
			this.del = original.del;
			this.ins = original.ins;
		}

		/// <inheritdoc />
		public void Deconstruct(out PortionRef Del, out PortionRef Ins) {
			Del = this.Del;
			Ins = this.Ins;
		}
	}

	/// <summary>
	/// Describing a marker.
	/// </summary>
	/// <seealso cref="ParagraphMarker"/>
	/// <seealso cref="TextAsMarker"/>
	public abstract record ListMarker {

		/// <summary>
		/// Create a new marker for the given paragraph.
		/// </summary>
		/// <param name="marker"></param>
		/// <param name="paragraph"></param>
		/// <returns></returns>
		public static ListMarker From(string marker, IParagraph paragraph) => new ParagraphMarker(marker, paragraph);
		
		/// <summary>
		/// Create a new marker for the given portion.
		/// </summary>
		/// <param name="portion"></param>
		/// <returns></returns>
		public static ListMarker From(IPortion portion) => new TextAsMarker(portion);

		/// <summary>
		/// The area of the marker in the absolute space.
		/// </summary>
		/// <param name="anchor"></param>
		/// <returns></returns>
		public abstract Rectangle GetRect(Anchor anchor);
		
		/// <inheritdoc cref="IMarker.Text" />
		/// <seealso cref="ParagraphMarker.Marker"/>
		/// <seealso cref="TextAsMarker.Portion"/>
		public abstract string? Text { get; }

		/// <inheritdoc />
		public override string ToString() {
			var builder = new StringBuilder();
			builder.Append("ListMarker");
			builder.Append(" { ");
			if (this.PrintMembers(builder)) {
				builder.Append(' ');
			}
			builder.Append('}');
			return builder.ToString();
		}

		/// <inheritdoc />
		protected virtual bool PrintMembers(StringBuilder builder){
			// Text is abstract, so this prints whatever the concrete marker reports: the stored
			// marker string or the portion's text.
			builder.Append("Text = ");
			builder.Append(Text);
			return true;
		}
		/// <inheritdoc />
		public override int GetHashCode() => EqualityComparer<Type>.Default.GetHashCode(EqualityContract);
		/// <inheritdoc />
		public virtual bool Equals(ListMarker? other)
			=> ReferenceEquals(this, other) || (other is not null && EqualityContract == other.EqualityContract);
		
		/// <inheritdoc />
		protected ListMarker(ListMarker original)
		{
		}
		
		/// <inheritdoc />
		protected ListMarker() { }
	
		/// <summary><para>
		/// Describes a marker of a <see cref="IPortion"/> in a <see cref="IParagraph"/>.
		/// </para></summary>
		public sealed record ParagraphMarker : ListMarker {

			readonly string marker;
			readonly IParagraph paragraph;

			/// <inheritdoc />
			public ParagraphMarker(string Marker, IParagraph Paragraph) {
				this.marker = Marker;
				this.paragraph = Paragraph;
			}

			/// <summary>
			/// The actual marker value.
			/// </summary>
			public string Marker { get => this.marker; init => this.marker = value; }
			
			/// <summary>
			/// The paragraph holding the marker.
			/// </summary>
			public IParagraph Paragraph { get => this.paragraph; init => this.paragraph = value; }

			/// <inheritdoc />
			public override Rectangle GetRect(Anchor anchor) {
				// The marker area sits between the paragraph's indented start and its left edge,
				// offset by the anchor origin. For example, with an origin of (10, 20), a
				// paragraph rect with Left 100, Top 5 and Bottom 30, and an indent of -20, the
				// result runs from (90, 25) to (110, 50).
				var origin = anchor.GetOrigin();
				var rect = Paragraph.GetRect();
				var effective = Paragraph.ParagraphFormat.GetEffective();
				// The indent is added to the paragraph's left edge. A negative indent places the
				// marker's left side before the text start.
				var indent = rect.Left + effective.Indent;
				var topLeft = new Point(origin.X + indent, origin.Y + rect.Top);
				// The right edge is the paragraph's left edge, without the indent. The marker box
				// therefore only has positive width when the effective indent is negative.
				var bottomRight = new Point(origin.X + rect.Left, origin.Y + rect.Bottom);
				return new(topLeft, bottomRight);
			}
			
			/// <inheritdoc />
			public override string? Text => Marker;

			/// <inheritdoc />
			public override string ToString() {
				var builder = new StringBuilder();
				builder.Append("ParagraphMarker");
				builder.Append(" { ");
				if (PrintMembers(builder)) {
					builder.Append(' ');
				}
				builder.Append('}');
				return builder.ToString();
			}

			/// <inheritdoc />
			protected override bool PrintMembers(StringBuilder builder) {
				if (base.PrintMembers(builder)) {
					builder.Append(", ");
				}
				builder.Append("Marker = ");
				builder.Append(this.Marker);
				builder.Append(", Paragraph = ");
				builder.Append(this.Paragraph);
				return true;
			}

			/// <inheritdoc />
			public override int GetHashCode() {
				var hash = base.GetHashCode();
				hash = ((hash * -1521134295) + EqualityComparer<string>.Default.GetHashCode(this.marker));
				hash = ((hash * -1521134295) + EqualityComparer<IParagraph>.Default.GetHashCode(this.paragraph));
				return hash;
			}
			
			/// <inheritdoc />
			public bool Equals(ParagraphMarker? other)
				=> ReferenceEquals(this, other) || (
					base.Equals(other) &&
					EqualityComparer<string>.Default.Equals(this.marker, other.marker) &&
					EqualityComparer<IParagraph>.Default.Equals(this.paragraph, other.paragraph)
				);

			ParagraphMarker(ParagraphMarker original) : base(original)
			{
				this.marker = original.marker;
				this.paragraph = original.paragraph;
			}

			/// <inheritdoc />
			public void Deconstruct(out string Marker, out IParagraph Paragraph) {
				Marker = this.Marker;
				Paragraph = this.Paragraph;
			}
		}
		
		/// <summary><para>
		/// Describes a marker of a <see cref="IPortion"/> in a <see cref="IParagraph"/>.
		/// </para></summary>
		public sealed record TextAsMarker : ListMarker {

			readonly IPortion portion;

			/// <inheritdoc />
			public TextAsMarker(IPortion Portion) => this.portion = Portion;

			/// <summary>
			/// The portion used as a marker.
			/// </summary>
			public IPortion Portion { get => this.portion; init => this.portion = value; }
			
			/// <inheritdoc />
			public override Rectangle GetRect(Anchor anchor) => Portion.GetRect(anchor);
			
			/// <inheritdoc />
			public override string? Text => Portion.Text;

			/// <inheritdoc />
			public override string ToString() {
				var builder = new StringBuilder();
				builder.Append("TextAsMarker");
				builder.Append(" { ");
				if (PrintMembers(builder)) {
					builder.Append(' ');
				}
				builder.Append('}');
				return builder.ToString();
			}

			/// <inheritdoc />
			protected override bool PrintMembers(StringBuilder builder) {
				if (base.PrintMembers(builder)) {
					builder.Append(", ");
				}
				builder.Append("Portion = ");
				builder.Append(this.Portion);
				return true;
			}

			/// <inheritdoc />
			public override int GetHashCode() {
				var hash = base.GetHashCode();
				hash = (((hash * -1521134295) + EqualityComparer<IPortion>.Default.GetHashCode(this.portion)));
				return hash;
			}

			/// <inheritdoc />
			public bool Equals(TextAsMarker? other)
				=> ReferenceEquals(this, other) || (
					base.Equals(other) &&
					EqualityComparer<IPortion>.Default.Equals(this.portion, other.portion)
				);

			TextAsMarker(TextAsMarker original) : base(original)
			{
				this.portion = original.portion;
			}

			/// <inheritdoc />
			public void Deconstruct(out IPortion Portion) => Portion = this.Portion;
		}
	}

	/// <summary><para>
	/// Marks a marker being changed in a paragraph.
	/// </para></summary>
	/// <seealso cref="MarkerDelIns"/>
	public sealed record MarkerChange : TextEvent {

		readonly Anchor anchor;
		readonly ListMarker marker;

		/// <inheritdoc />
		public MarkerChange(Anchor Anchor, ListMarker Marker, Revision Change) : base(Change)
		{
			// The origin is the anchor's origin, while the rectangle is the marker's own area
			// computed against that same anchor.
			this.anchor = Anchor;
			this.marker = Marker;
		}
		
		/// <summary>
		/// The anchor of our marker.
		/// </summary>
		public Anchor Anchor { get => this.anchor; init => this.anchor = value; }
		
		/// <summary>
		/// The marker.
		/// </summary>
		public ListMarker Marker { get => this.marker; init => this.marker = value; }

		/// <inheritdoc />
		protected override Point GetOrigin() => this.Anchor.GetOrigin();

		/// <inheritdoc />
		protected override Rectangle GetRect() => Marker.GetRect(Anchor);

		/// <inheritdoc />
		public override string ToString() {
			var builder = new StringBuilder();
			builder.Append("MarkerChange");
			builder.Append(" { ");
			if (PrintMembers(builder)) {
				builder.Append(' ');
			}
			builder.Append('}');
			return builder.ToString();
		}

		/// <inheritdoc />
		protected override bool PrintMembers(StringBuilder builder) {
			if (base.PrintMembers(builder)) {
				builder.Append(", ");
			}
			builder.Append("Anchor = ");
			builder.Append(this.Anchor);
			builder.Append(", Marker = ");
			builder.Append(this.Marker);
			return true;
		}

		/// <inheritdoc />
		public override int GetHashCode() {
			var hash = base.GetHashCode();
			hash = ((hash * -1521134295) + EqualityComparer<Anchor>.Default.GetHashCode(this.anchor));
			hash = ((hash * -1521134295) + EqualityComparer<ListMarker>.Default.GetHashCode(this.marker));
			return hash;
		}

		/// <inheritdoc />
		public bool Equals(MarkerChange? other)
			=> ReferenceEquals(this, other) || (
				base.Equals(other) &&
				EqualityComparer<Anchor>.Default.Equals(this.anchor, other.anchor) &&
				EqualityComparer<ListMarker>.Default.Equals(this.marker, other.marker)
			);

		MarkerChange(MarkerChange original) : base(original)
		{
			this.anchor = original.anchor;
			this.marker = original.marker;
		}
		
		/// <inheritdoc />
		public void Deconstruct(out Anchor Anchor, out ListMarker Marker, out Revision Change) {
			Anchor = this.Anchor;
			Marker = this.Marker;
			Change = this.Change;
		}
	}
	
	/// <summary><para>
	/// Marks a change to a marker being added/removed in a paragraph.
	/// </para></summary>
	/// <seealso cref="MarkerChange"/>
	public sealed record MarkerDelIns : TextEvent {

		readonly Anchor anchor;
		readonly ListMarker del;
		readonly ListMarker ins;

		/// <inheritdoc />
		public MarkerDelIns(Anchor Anchor, ListMarker Del, ListMarker Ins) : base(Revision.Replacement)
		{
			// Always a Revision.Replacement. Origin and Rect both come from the inserted marker,
			// laid out against this anchor, and Text is always null for this event.
			this.anchor = Anchor;
			this.del = Del;
			this.ins = Ins;
		}
		
		/// <summary>
		/// The anchor of our marker.
		/// </summary>
		public Anchor Anchor { get => this.anchor; init => this.anchor = value; }
		
		/// <summary>
		/// The marker before the change.
		/// </summary>
		public ListMarker Del { get => this.del; init => this.del = value; }
		
		/// <summary>
		/// The marker after the change.
		/// </summary>
		public ListMarker Ins { get => this.ins; init => this.ins = value; }

		/// <inheritdoc />
		protected override Point GetOrigin() => this.Ins.GetRect(this.Anchor).TopLeft;

		/// <inheritdoc />
		protected override Rectangle GetRect() => Ins.GetRect(this.Anchor);
		
		/// <inheritdoc />
		public override string? Text => null;

		/// <inheritdoc />
		public override string ToString() {
			var builder = new StringBuilder();
			builder.Append("MarkerDelIns");
			builder.Append(" { ");
			if (PrintMembers(builder)) {
				builder.Append(' ');
			}
			builder.Append('}');
			return builder.ToString();
		}

		/// <inheritdoc />
		protected override bool PrintMembers(StringBuilder builder) {
			if (base.PrintMembers(builder)) {
				builder.Append(", ");
			}
			builder.Append("Anchor = ");
			builder.Append(this.Anchor);
			builder.Append(", Del = ");
			builder.Append(this.Del);
			builder.Append(", Ins = ");
			builder.Append(this.Ins);
			return true;
		}

		/// <inheritdoc />
		public override int GetHashCode() {
			var hash = base.GetHashCode();
			hash = ((hash * -1521134295) + EqualityComparer<Anchor>.Default.GetHashCode(this.anchor));
			hash = ((hash * -1521134295) + EqualityComparer<ListMarker>.Default.GetHashCode(this.del));
			hash = ((hash * -1521134295) + EqualityComparer<ListMarker>.Default.GetHashCode(this.ins));
			return hash;
		}

		/// <inheritdoc />
		public bool Equals(MarkerDelIns? other)
			=> ReferenceEquals(this, other) || (
				base.Equals(other) &&
				EqualityComparer<Anchor>.Default.Equals(this.anchor, other.anchor) &&
				EqualityComparer<ListMarker>.Default.Equals(this.del, other.del) &&
				EqualityComparer<ListMarker>.Default.Equals(this.ins, other.ins)
			);

		MarkerDelIns(MarkerDelIns original) : base(original)
		{
			this.anchor = original.anchor;
			this.del = original.del;
			this.ins = original.ins;
		}
		
		/// <inheritdoc />
		public void Deconstruct(out Anchor Anchor, out ListMarker Del, out ListMarker Ins) {
			Anchor = this.Anchor;
			Del = this.Del;
			Ins = this.Ins;
		}
	}

	/// <summary><para>
	/// Marks a change to an <see cref="IParagraph"/>.
	/// </para></summary>
	public sealed record ParagraphChange : ParagraphEvent {
		
		readonly Anchor anchor;
		readonly string? marker;
		readonly IParagraph paragraph;

		/// <inheritdoc />
		public ParagraphChange(Anchor Anchor, string? Marker, IParagraph Paragraph, Revision Change) : base(Change)
		{
			// Origin is the anchor's origin, not the paragraph's top-left. Paragraphs in the same
			// container therefore share an origin and are ordered by their rectangles.
			this.anchor = Anchor;
			this.marker = Marker;
			this.paragraph = Paragraph;
		}
		
		/// <summary>
		/// The container of <see cref="Paragraph"/>.
		/// </summary>
		public Anchor Anchor { get => this.anchor; init => this.anchor = value; }
		
		/// <summary>
		/// The changed marker (if any).
		/// </summary>
		public string? Marker { get => this.marker; init => this.marker = value; }
		
		/// <summary>
		/// The modified paragraph.
		/// </summary>
		public IParagraph Paragraph { get => this.paragraph; init => this.paragraph = value; }
		
		/// <inheritdoc />
		protected override Point GetOrigin() => this.Anchor.GetOrigin();

		/// <inheritdoc />
		protected override Rectangle GetRect() => Paragraph.GetRect(Anchor);

		/// <inheritdoc />
		public override string? Text => Paragraph.Text;

		/// <summary>
		/// The total &quot;text&quot; value of the paragraph.
		/// Includes the text from the <see cref="Marker"/> when present.
		/// </summary>
		public string? GetEffectiveText()
			=> EnumerableExtensions.StringConcat(Seed());

		IEnumerable<string?> Seed() {
			// The marker, when present, is followed by a single space before the paragraph text.
			// For example, marker "1." and text "Intro" give "1. Intro". When only the text
			// exists, it is returned alone.
			if(Marker is { } marker) {
				yield return marker;
				yield return " ";
			}
			if(Text is { } text) {
				yield return text;
			}
		}

		/// <inheritdoc />
		public override string ToString() {
			var builder = new StringBuilder();
			builder.Append("ParagraphChange");
			builder.Append(" { ");
			if (PrintMembers(builder)) {
				builder.Append(' ');
			}
			builder.Append('}');
			return builder.ToString();
		}

		/// <inheritdoc />
		protected override bool PrintMembers(StringBuilder builder) {
			if (base.PrintMembers(builder)) {
				builder.Append(", ");
			}
			builder.Append("Anchor = ");
			builder.Append(this.Anchor);
			builder.Append(", Marker = ");
			builder.Append(this.Marker);
			builder.Append(", Paragraph = ");
			builder.Append(this.Paragraph);
			return true;
		}

		/// <inheritdoc />
		public override int GetHashCode() {
			var hash = base.GetHashCode();
			hash = ((hash * -1521134295) + EqualityComparer<Anchor>.Default.GetHashCode(this.anchor));
			hash = ((hash * -1521134295) + EqualityComparer<string?>.Default.GetHashCode(this.marker));
			hash = ((hash * -1521134295) + EqualityComparer<IParagraph>.Default.GetHashCode(this.paragraph));
			return hash;
		}
		
		/// <inheritdoc />
		public bool Equals(ParagraphChange? other)
			=> ReferenceEquals(this, other) || (
				base.Equals(other) &&
				EqualityComparer<Anchor>.Default.Equals(this.anchor, other.anchor) &&
				EqualityComparer<string?>.Default.Equals(this.marker, other.marker) &&
				EqualityComparer<IParagraph>.Default.Equals(this.paragraph, other.paragraph)
			);

		ParagraphChange(ParagraphChange original) : base(original)
		{
			this.anchor = original.anchor;
			this.marker = original.marker;
			this.paragraph = original.paragraph;
		}
		
		/// <inheritdoc />
		public void Deconstruct(out Anchor Anchor, out string? Marker, out IParagraph Paragraph, out Revision Change) {
			Anchor = this.Anchor;
			Marker = this.Marker;
			Paragraph = this.Paragraph;
			Change = this.Change;
		}
	}

	/// <summary><para>
	/// Marks a change to a table cell.
	/// </para></summary>
	public sealed record CellChange : SlideEvent {
		
		readonly ITable table;
		readonly CellRef topLeft;
		readonly CellRef bottomRight;

		/// <summary><para>
		/// Create a new <see cref="CellChange"/> event.
		/// </para></summary>
		/// <param name="Table"></param>
		/// <param name="TopLeft">Top left cell reference.</param>
		/// <param name="BottomRight">Bottom right cell reference.</param>
		/// <param name="Change"></param>
		public CellChange(ITable Table, CellRef TopLeft, CellRef BottomRight, Revision Change)
			: base(Change)
		{
			// TopLeft and BottomRight are cell references spanning the changed block. Both the
			// rectangle and the origin are computed from the table at read time.
			this.table = Table;
			this.topLeft = TopLeft;
			this.bottomRight = BottomRight;
		}
		
		/// <summary>
		/// The table holding the changed cell.
		/// </summary>
		public ITable Table { get => this.table; init => this.table = value; }
		
		/// <summary>
		/// Top left of the actual cell change.
		/// </summary>
		public CellRef TopLeft { get => this.topLeft; init => this.topLeft = value; }
		
		/// <summary>
		/// Bottom right of the actual cell change.
		/// </summary>
		public CellRef BottomRight { get => this.bottomRight; init => this.bottomRight = value; }

		/// <inheritdoc />
		protected override Point GetOrigin() => GetRect().TopLeft;

		/// <inheritdoc />
		protected override Rectangle GetRect() => Table.GetRect(TopLeft, BottomRight);

		/// <inheritdoc />
		public override string ToString() {
			var builder = new StringBuilder();
			builder.Append("CellChange");
			builder.Append(" { ");
			if (PrintMembers(builder)) {
				builder.Append(' ');
			}
			builder.Append('}');
			return builder.ToString();
		}

		/// <inheritdoc />
		protected override bool PrintMembers(StringBuilder builder) {
			if (base.PrintMembers(builder)) {
				builder.Append(", ");
			}
			builder.Append("Table = ");
			builder.Append(this.Table);
			builder.Append(", TopLeft = ");
			builder.Append(this.TopLeft);
			builder.Append(", BottomRight = ");
			builder.Append(this.BottomRight);
			return true;
		}

		/// <inheritdoc />
		public override int GetHashCode() {
			var hash = base.GetHashCode();
			hash = ((hash * -1521134295) + EqualityComparer<ITable>.Default.GetHashCode(this.table));
			hash = ((hash * -1521134295) + EqualityComparer<CellRef>.Default.GetHashCode(this.topLeft));
			hash = ((hash * -1521134295) + EqualityComparer<CellRef>.Default.GetHashCode(this.bottomRight));
			return hash;
		}

		/// <inheritdoc />
		public bool Equals(CellChange? other)
			=> ReferenceEquals(this, other) || (
				base.Equals(other) &&
				EqualityComparer<ITable>.Default.Equals(this.table, other.table) &&
				EqualityComparer<CellRef>.Default.Equals(this.topLeft, other.topLeft) &&
				EqualityComparer<CellRef>.Default.Equals(this.bottomRight, other.bottomRight)
			);

		CellChange(CellChange original) : base(original)
		{
			this.table = original.table;
			this.topLeft = original.topLeft;
			this.bottomRight = original.bottomRight;
		}

		/// <inheritdoc />
		public void Deconstruct(out ITable Table, out CellRef TopLeft, out CellRef BottomRight, out Revision Change) {
			Table = this.Table;
			TopLeft = this.TopLeft;
			BottomRight = this.BottomRight;
			Change = this.Change;
		}
	}

	/// <summary><para>
	/// Marks a row change in a table,
	/// </para></summary>
	public sealed record RowChange : SlideEvent {
		
		readonly ITable table;
		readonly int row;

		/// <summary><para>
		/// Create a new <see cref="RowChange"/> instance.
		/// </para></summary>
		/// <param name="Table"></param>
		/// <param name="Row">Row index.</param>
		/// <param name="Change"></param>
		public RowChange(ITable Table, int Row, Revision Change) : base(Change)
		{
			// The rectangle spans every column of this row, from column 0 to Columns.Count - 1.
			// Cell references here are built row first, then column.
			this.table = Table;
			this.row = Row;
		}
		
		/// <summary>
		/// The table holding <see cref="Row"/>.
		/// </summary>
		public ITable Table { get => this.table; init => this.table = value; }
		
		/// <summary>
		/// Row index.
		/// </summary>
		public int Row { get => this.row; init => this.row = value; }

		/// <inheritdoc />
		protected override Point GetOrigin() => GetRect().TopLeft;

		/// <inheritdoc />
		protected override Rectangle GetRect() => Table.GetRect(new(Row, 0), new(Row, Table.Columns.Count - 1));

		/// <inheritdoc />
		public override string ToString() {
			var builder = new StringBuilder();
			builder.Append("RowChange");
			builder.Append(" { ");
			if (PrintMembers(builder)) {
				builder.Append(' ');
			}
			builder.Append('}');
			return builder.ToString();
		}

		/// <inheritdoc />
		protected override bool PrintMembers(StringBuilder builder) {
			if (base.PrintMembers(builder)) {
				builder.Append(", ");
			}
			builder.Append("Table = ");
			builder.Append(this.Table);
			builder.Append(", Row = ");
			builder.Append(this.Row);
			return true;
		}

		/// <inheritdoc />
		public override int GetHashCode() {
			var hash = base.GetHashCode();
			hash = ((hash * -1521134295) + EqualityComparer<ITable>.Default.GetHashCode(this.table));
			hash = ((hash * -1521134295) + EqualityComparer<int>.Default.GetHashCode(this.row));
			return hash;
		}
		/// <inheritdoc />
		public bool Equals(RowChange? other)
			=> ReferenceEquals(this, other) || (
				base.Equals(other) &&
				EqualityComparer<ITable>.Default.Equals(this.table, other.table) &&
				EqualityComparer<int>.Default.Equals(this.row, other.row)
			);

		RowChange(RowChange original) : base(original)
		{
			this.table = original.table;
			this.row = original.row;
		}
		
		/// <inheritdoc />
		public void Deconstruct(out ITable Table, out int Row, out Revision Change) {
			Table = this.Table;
			Row = this.Row;
			Change = this.Change;
		}
	}

	/// <summary><para>
	/// Marks a column change in a table,
	/// </para></summary>
	public sealed record ColChange : SlideEvent {
		
		readonly ITable table;
		readonly int col;

		/// <summary><para>
		/// Create a new <see cref="ColChange"/> instance.
		/// </para></summary>
		/// <param name="Table"></param>
		/// <param name="Col">Column index.</param>
		/// <param name="Change"></param>
		public ColChange(ITable Table, int Col, Revision Change) : base(Change)
		{
			// The rectangle spans every row of this column, from row 0 to Rows.Count - 1. Cell
			// references are built row first, then column.
			this.table = Table;
			this.col = Col;
		}
		
		/// <summary>
		/// The table holding <see cref="Col"/>.
		/// </summary>
		public ITable Table { get => this.table; init => this.table = value; }
		
		/// <summary>
		/// Column index.
		/// </summary>
		public int Col { get => this.col; init => this.col = value; }

		/// <inheritdoc />
		protected override Point GetOrigin() => GetRect().TopLeft;

		/// <inheritdoc />
		protected override Rectangle GetRect() => Table.GetRect(new(0, Col), new(Table.Rows.Count - 1, Col));

		/// <inheritdoc />
		public override string ToString() {
			var builder = new StringBuilder();
			builder.Append("ColChange");
			builder.Append(" { ");
			if (PrintMembers(builder)) {
				builder.Append(' ');
			}
			builder.Append('}');
			return builder.ToString();
		}

		/// <inheritdoc />
		protected override bool PrintMembers(StringBuilder builder) {
			if (base.PrintMembers(builder)) {
				builder.Append(", ");
			}
			builder.Append("Table = ");
			builder.Append(this.Table);
			builder.Append(", Col = ");
			builder.Append(this.Col);
			return true;
		}

		/// <inheritdoc />
		public override int GetHashCode() {
			var hash = base.GetHashCode();
			hash = ((hash * -1521134295) + EqualityComparer<ITable>.Default.GetHashCode(this.table));
			hash = ((hash * -1521134295) + EqualityComparer<int>.Default.GetHashCode(this.col));
			return hash;
		}

		/// <inheritdoc />
		public bool Equals(ColChange? other)
			=> ReferenceEquals(this, other) || (
				base.Equals(other) &&
				EqualityComparer<ITable>.Default.Equals(this.table, other.table) &&
				EqualityComparer<int>.Default.Equals(this.col, other.col)
			);

		ColChange(ColChange original) : base(original)
		{
			this.table = original.table;
			this.col = original.col;
		}
		
		/// <inheritdoc />
		public void Deconstruct(out ITable Table, out int Col, out Revision Change) {
			Table = this.Table;
			Col = this.Col;
			Change = this.Change;
		}
	}

	/// <summary><para>
	/// Marks a change to an <see cref="IGraphicalObject"/> with a <see cref="ITableObject"/> model.
	/// </para></summary>
	public sealed record TableChange : SlideEvent {
		
		/// <summary>
		/// The origin comes from the table's computed rect, while Rect comes from the table frame's
		/// rectangle, so the two are derived independently.
		/// </summary>
		readonly ITable table;

		/// <summary><para>
		/// Create a new <see cref="TableChange"/> event.
		/// </para></summary>
		/// <param name="Table">Changed table.</param>
		/// <param name="Change"></param>
		public TableChange(ITable Table, Revision Change) : base(Change)
			=> this.table = Table;
		
		/// <summary>
		/// The modified shape.
		/// </summary>
		public ITable Table { get => this.table; init => this.table = value; }

		/// <inheritdoc />
		protected override Point GetOrigin() => Table.GetRect().TopLeft;

		/// <inheritdoc />
		protected override Rectangle GetRect() => Table.Frame.Rectangle.ToRectangle();

		/// <inheritdoc />
		public override string ToString() {
			var builder = new StringBuilder();
			builder.Append("TableChange");
			builder.Append(" { ");
			if (PrintMembers(builder)) {
				builder.Append(' ');
			}
			builder.Append('}');
			return builder.ToString();
		}

		/// <inheritdoc />
		protected override bool PrintMembers(StringBuilder builder) {
			if (base.PrintMembers(builder)) {
				builder.Append(", ");
			}
			builder.Append("Table = ");
			builder.Append(this.Table);
			return true;
		}

		/// <inheritdoc />
		public override int GetHashCode() {
			var hash = base.GetHashCode();
			hash = ((hash * -1521134295) + EqualityComparer<ITable>.Default.GetHashCode(this.table));
			return hash;
		}

		/// <inheritdoc />
		public bool Equals(TableChange? other)
			=> ReferenceEquals(this, other) || (
				base.Equals(other) &&
				EqualityComparer<ITable>.Default.Equals(this.table, other.table)
			);

		TableChange(TableChange original) : base(original)
			=> this.table = original.table;

		/// <inheritdoc />
		public void Deconstruct(out ITable Table, out Revision Change) {
			Table = this.Table;
			Change = this.Change;
		}
	}

	
	/// <summary><para>
	/// Depicting a <see cref="Revision"/> to a chart.
	/// </para></summary>
	public sealed record ChartChange : SlideEvent {
		
		readonly IChart chart;
		
		/// <inheritdoc />
		public ChartChange(IChart Chart, Revision Change) : base(Change)
			=> this.chart = Chart;
		
		/// <summary>
		/// The actual modified <see cref="Chart"/>.
		/// </summary>
		public IChart Chart { get => this.chart; init => this.chart = value; }
		
		/// <inheritdoc />
		protected override Point GetOrigin() => Chart.GetRect().TopLeft;

		/// <inheritdoc />
		protected override Rectangle GetRect() => Chart.GetRect();

		/// <inheritdoc />
		public override string ToString() {
			var builder = new StringBuilder();
			builder.Append("ChartChange");
			builder.Append(" { ");
			if (PrintMembers(builder)) {
				builder.Append(' ');
			}
			builder.Append('}');
			return builder.ToString();
		}

		/// <inheritdoc />
		protected override bool PrintMembers(StringBuilder builder) {
			if (base.PrintMembers(builder)) {
				builder.Append(", ");
			}
			builder.Append("Chart = ");
			builder.Append(this.Chart);
			return true;
		}

		/// <inheritdoc />
		public override int GetHashCode() {
			var hash = base.GetHashCode();
			hash = ((hash * -1521134295) + EqualityComparer<IChart>.Default.GetHashCode(this.chart));
			return hash;
		}
		
		/// <inheritdoc />
		public bool Equals(ChartChange? other) 
			=> ReferenceEquals(this, other) || (
				base.Equals(other) &&
				EqualityComparer<IChart>.Default.Equals(this.chart, other.chart)
			);

		ChartChange(ChartChange original) : base(original)
			=> this.chart = original.chart;

		/// <inheritdoc />
		public void Deconstruct(out IChart Chart, out Revision Change) {
			Chart = this.Chart;
			Change = this.Change;
		}
	}

	/// <summary><para>
	/// Marks a changed <see cref="IShape"/> in a slide.
	/// </para></summary>
	public sealed record ShapeChange : SlideEvent {

		readonly IShape shape;

		/// <summary><para>
		/// Create a new <see cref="ShapeChange"/> event.
		/// </para></summary>
		/// <param name="Shape">The modified <see cref="IShape"/>.</param>
		/// <param name="Change"></param>
		public ShapeChange(IShape Shape, Revision Change) : base(Change)
			=> this.shape = Shape;

		/// <summary>
		/// The modified shape.
		/// </summary>
		public IShape Shape { get => this.shape; init => this.shape = value;}

		/// <inheritdoc />
		protected override Point GetOrigin() => Shape.GetRect().TopLeft;

		/// <inheritdoc />
		protected override Rectangle GetRect() => Shape.GetRect();

		/// <inheritdoc />
		public override string ToString() {
			var builder = new StringBuilder();
			builder.Append("ShapeChange");
			builder.Append(" { ");
			if (PrintMembers(builder)) {
				builder.Append(' ');
			}
			builder.Append('}');
			return builder.ToString();
		}

		/// <inheritdoc />
		protected override bool PrintMembers(StringBuilder builder) {
			if (base.PrintMembers(builder)) {
				builder.Append(", ");
			}
			builder.Append("Shape = ");
			builder.Append(this.Shape);
			return true;
		}

		/// <inheritdoc />
		public override int GetHashCode() {
			var hash = base.GetHashCode();
			hash = ((hash * -1521134295) + EqualityComparer<IShape>.Default.GetHashCode(this.shape));
			return hash;
		}
		
		/// <inheritdoc />
		public bool Equals(ShapeChange? other) 
			=> ReferenceEquals(this, other) || (
				base.Equals(other) &&
				EqualityComparer<IShape>.Default.Equals(this.shape, other.shape)
			);

		ShapeChange(ShapeChange original) : base(original)
			=> this.shape = original.shape;

		/// <inheritdoc />
		public void Deconstruct(out IShape Shape, out Revision Change) {
			Shape = this.Shape;
			Change = this.Change;
		}
	}

	/// <summary><para>
	/// Marks a moved <see cref="IShape"/>.
	/// </para></summary>
	/// <seealso cref="ShapeMoveFrom"/>
	public abstract record MoveEvent : SlideEvent {
		/// <inheritdoc />
		protected MoveEvent(Revision Change) : base(Change) { }

		/// <inheritdoc />
		public override string ToString() {
			var builder = new StringBuilder();
			builder.Append("MoveEvent");
			builder.Append(" { ");
			if (PrintMembers(builder)) {
				builder.Append(' ');
			}
			builder.Append('}');
			return builder.ToString();
		}

		/// <inheritdoc />
		protected override bool PrintMembers(StringBuilder builder) => base.PrintMembers(builder);

		/// <inheritdoc />
		public override int GetHashCode() => base.GetHashCode();

		/// <inheritdoc />
		public virtual bool Equals(MoveEvent? other)
			=> ReferenceEquals(this, other) || base.Equals(other);

		/// <inheritdoc />
		protected MoveEvent(MoveEvent original) : base(original) { }

		/// <inheritdoc />
		public new void Deconstruct(out Revision Change)
			=> Change = this.Change;
	}

	/// <summary><para>
	/// Marks a <see cref="Revision.MoveFrom"/> &quot;movement&quot; of a shape.
	/// </para></summary>
	public sealed record ShapeMoveFrom : MoveEvent {

		/// <summary>
		/// Together with Revision.MoveFrom, this id pairs the event with the ShapeMoveTo holding
		/// the same id.
		/// </summary>
		readonly int moveId;
		readonly IShape relativeAnchor;
		readonly Rectangle prev;

		/// <inheritdoc />
		public ShapeMoveFrom(int MoveId, IShape RelativeAnchor, Rectangle Prev) : base(Revision.MoveFrom)
		{
			// MoveId is the only link between this event and its ShapeMoveTo. Both halves of one
			// move must be created with the same id.
			this.moveId = MoveId;
			this.relativeAnchor = RelativeAnchor;
			this.prev = Prev;
		}
		
		/// <summary>
		/// The shared id with the <see cref="ShapeMoveTo"/>.
		/// Used to correlate the indirect &quot;to&quot; and &quot;from&quot; pieces.
		/// </summary>
		public int MoveId { get => this.moveId; init => this.moveId = value; }
		
		/// <summary>
		/// Anchor used to calculated &quot;absolute&quot; points.
		/// </summary>
		public IShape RelativeAnchor { get => this.relativeAnchor; init => this.relativeAnchor = value; }
		
		/// <summary>
		/// The previous shape, normalized to the top-left corner, so that <see cref="ShapeMoveTo"/> is anchor.
		/// </summary>
		public Rectangle Prev { get => this.prev; init => this.prev = value; }

		/// <summary>
		/// Create a new <see cref="ShapeMoveFrom"/> from the given previous/current shapes.
		/// </summary>
		/// <param name="moveId"><see cref="MoveId"/></param>
		/// <param name="prev">Shape in the previous version.</param>
		/// <param name="curr">Shape in the new version.</param>
		/// <returns><see cref="ShapeMoveFrom"/> with <see cref="Prev"/> and <see cref="RelativeAnchor"/></returns>
		public static ShapeMoveFrom From(int moveId, IShape prev, IShape curr) {
			// Prev is stored relative to the current shape's top-left. For example, with the old
			// shape at (100, 50) and the new one at (300, 80), Prev starts at (-200, -30). GetRect
			// adds the anchor's current top-left back, giving (100, 50) again. If the anchor shape
			// later moves, the reported "from" area moves with it.
			var prevRect = prev.GetRect() - curr.GetRect().TopLeft;
			return new(moveId, curr, prevRect);
		}

		/// <inheritdoc />
		protected override Point GetOrigin() => Prev.TopLeft + RelativeAnchor.GetRect().TopLeft;
		
		/// <inheritdoc />
		protected override Rectangle GetRect() => Prev + RelativeAnchor.GetRect().TopLeft;

		/// <inheritdoc />
		public override string ToString() {
			var builder = new StringBuilder();
			builder.Append("ShapeMoveFrom");
			builder.Append(" { ");
			if (PrintMembers(builder)) {
				builder.Append(' ');
			}
			builder.Append('}');
			return builder.ToString();
		}

		/// <inheritdoc />
		protected override bool PrintMembers(StringBuilder builder) {
			if (base.PrintMembers(builder)) {
				builder.Append(", ");
			}
			builder.Append("MoveId = ");
			builder.Append(this.MoveId);
			builder.Append(", RelativeAnchor = ");
			builder.Append(this.RelativeAnchor);
			builder.Append(", Prev = ");
			builder.Append(this.Prev);
			return true;
		}

		/// <inheritdoc />
		public override int GetHashCode() {
			var hash = base.GetHashCode();
			hash = ((hash * -1521134295) + EqualityComparer<int>.Default.GetHashCode(moveId));
			hash = ((hash * -1521134295) + EqualityComparer<IShape>.Default.GetHashCode(relativeAnchor));
			hash = ((hash * -1521134295) + EqualityComparer<Rectangle>.Default.GetHashCode(prev));
			return hash;
		}
		
		/// <inheritdoc />
		public bool Equals(ShapeMoveFrom? other)
			=> ReferenceEquals(this, other) || (
				base.Equals(other) &&
				EqualityComparer<int>.Default.Equals(this.moveId, other.moveId) &&
				EqualityComparer<IShape>.Default.Equals(this.relativeAnchor, other.relativeAnchor) &&
				EqualityComparer<Rectangle>.Default.Equals(this.prev, other.prev)
			);

		ShapeMoveFrom(ShapeMoveFrom original) : base(original)
		{
			this.moveId = original.moveId;
			this.relativeAnchor = original.relativeAnchor;
			this.prev = original.prev;
		}

		/// <inheritdoc />
		public void Deconstruct(out int MoveId, out IShape RelativeAnchor, out Rectangle Prev) {
			MoveId = this.MoveId;
			RelativeAnchor = this.RelativeAnchor;
			Prev = this.Prev;
		}
	}

	/// <summary><para>
	/// Marks a <see cref="Revision.MoveTo"/> &quot;movement&quot; of a shape.
	/// </para></summary>
	public sealed record ShapeMoveTo : MoveEvent {

		readonly int moveId;
		/// <summary>
		/// Both Origin and Rect are the current shape's position at the time they are first read.
		/// </summary>
		readonly IShape curr;

		/// <inheritdoc />
		public ShapeMoveTo(int MoveId, IShape Curr) : base(Revision.MoveTo)
		{
			// Must carry the same MoveId as the matching ShapeMoveFrom so the two halves can be
			// correlated.
			this.moveId = MoveId;
			this.curr = Curr;
		}
		
		/// <summary>
		/// The shared id with the <see cref="ShapeMoveFrom"/>.
		/// Used to correlate the indirect &quot;to&quot; and &quot;from&quot; pieces.
		/// </summary>
		public int MoveId { get => this.moveId; init => this.moveId = value; }
		
		/// <summary>
		/// The current version of the shape.
		/// </summary>
		public IShape Curr { get => this.curr; init => this.curr = value; }

		/// <inheritdoc />
		protected override Point GetOrigin() => Curr.GetRect().TopLeft;
		
		/// <inheritdoc />
		protected override Rectangle GetRect() => Curr.GetRect();

		/// <inheritdoc />
		public override string ToString() {
			var builder = new StringBuilder();
			builder.Append("ShapeMoveTo");
			builder.Append(" { ");
			if (PrintMembers(builder)) {
				builder.Append(' ');
			}
			builder.Append('}');
			return builder.ToString();
		}

		/// <inheritdoc />
		protected override bool PrintMembers(StringBuilder builder) {
			if (base.PrintMembers(builder)) {
				builder.Append(", ");
			}
			builder.Append("MoveId = ");
			builder.Append(this.MoveId);
			builder.Append(", Curr = ");
			builder.Append(this.Curr);
			return true;
		}

		/// <inheritdoc />
		public override int GetHashCode() {
			var hash = base.GetHashCode();
			hash = ((hash * -1521134295) + EqualityComparer<int>.Default.GetHashCode(moveId));
			hash = ((hash * -1521134295) + EqualityComparer<IShape>.Default.GetHashCode(curr));
			return hash;
		}
		
		/// <inheritdoc />
		public bool Equals(ShapeMoveTo? other)
			=> ReferenceEquals(this, other) || (
				base.Equals(other) &&
				EqualityComparer<int>.Default.Equals(this.moveId, other.moveId) &&
				EqualityComparer<IShape>.Default.Equals(this.curr, other.curr)
			);

		ShapeMoveTo(ShapeMoveTo original) : base(original)
		{
			this.moveId = original.moveId;
			this.curr = original.curr;
		}
		
		/// <inheritdoc />
		public void Deconstruct(out int MoveId, out IShape Curr) {
			MoveId = this.MoveId;
			Curr = this.Curr;
		}
	}
}
