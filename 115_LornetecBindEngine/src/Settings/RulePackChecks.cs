using Lornetec.Bind.Engine.Views;
using Lornetec.Bind.Engine.Views.Numbering;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Settings;

internal static class RulePackChecks {

	/// <summary>
	/// Ordinal, so "N" is an unknown token.
	/// </summary>
	private static readonly HashSet<string> SeriesTokens = new HashSet<string>(
		new[]
		{
			"n",
			"party",
			"submission",
			"sub",
			"volume"
		},
		StringComparer.Ordinal);

	private static readonly HashSet<string> StampTokens = new HashSet<string>(
		new[]
		{
			"page",
			"total",
			"id",
			"label",
			"section",
			"legend"
		},
		StringComparer.Ordinal);

	private static readonly Dictionary<string, string[]> KnownLayouts = new Dictionary<string, string[]>(StringComparer.Ordinal) {
		["index"] = new string[1] { "builtIn:index-table@3" },
		["cover"] = new string[3] { "builtIn:cover@2", "builtIn:cover-us@1", "builtIn:cover@1" }
	};

	/// <summary>
	/// Every mistake we can find in the pack: identifier series, stamps and the
	/// index and cover layouts.
	/// </summary>
	public static IReadOnlyList<Problem> Problems(RulePack pack) {
		System.Collections.Generic.List<Problem> list = new System.Collections.Generic.List<Problem>();
		list.AddRange(pack.IdentifierSeries.Select((s, i) => (s, i, SeriesProblem(s.Pattern))).Where(x => x.Item3 != null).Select(
				x => new Problem("identifierSeries[" + x.i + "]", "series \"" + x.s.Name + "\"", x.Item3)));
		// A pack without reserved zones is checked against none.
		list.AddRange(pack.Stamps.Select((s, i) => (s, i, StampProblem(s, pack.ChangePolicy.ReservedZones ?? System.Array.Empty<ChangePolicyReservedZone>()))).Where(x => x.Item3 != null).Select(
				x => new Problem("stamps[" + x.i + "]", "stamp \"" + x.s.Content + "\"", x.Item3)));
		list.AddRange((from x in new[] {
					(part: "index", layout: pack.Templates.Index.Layout),
					(part: "cover", layout: pack.Templates.Cover.Layout)
				} select (x.part, x.layout, problem: LayoutProblem(x.part, x.layout))).Where(x => x.problem != null).Select(
				x => new Problem("templates." + x.part + ".layout", "layout " + x.part + " \"" + x.layout + "\"", x.problem)));
		return list.AsReadOnly();
	}

	internal static string? LayoutProblem(string part, string layout) {
		// The indexer throws for any part other than "index" or "cover"; matching is
		// case-sensitive.
		if (!KnownLayouts[part].Contains(layout, StringComparer.Ordinal)) {
			return "unknownLayout";
		}
		return null;
	}

	internal static string? SeriesProblem(string pattern) {
		List<TemplateSegment> list = Identifiers.ParseTemplate(pattern).Where(s => !s.IsText).ToList();
		// Only the first unknown token is reported, and it is checked before the count of "n"
		// tokens.
		IEnumerable<TemplateSegment> source = list.Where(t => !SeriesTokens.Contains(t.TokenId));
		TemplateSegment? obj = source.FirstOrDefault();
		if (obj != null) {
			return "unknownToken " + obj.TokenId;
		}
		switch (list.Count(t => t.TokenId == "n")) {
			case 0:
				return "noNumber";
			case 1:
				return null;
			default:
				return "twoNumbers";
		}
	}

	internal static string? StampProblem(
		StampDefinition stamp,
		IReadOnlyList<ChangePolicyReservedZone> zones) {
		IReadOnlyList<TemplateSegment> list = Identifiers.ParseTemplate(stamp.Content);
		// A stamp is empty when it has no segments or only text made of blank characters; any
		// token, even an unknown one, makes it non-empty.
		if (!list.Any((TemplateSegment s) => !s.IsText || s.Text.Any((char c) => !IsBlank(c)))) {
			return "empty";
		}
		TemplateSegment? obj = list.FirstOrDefault((TemplateSegment s) => !s.IsText && !StampTokens.Contains(s.TokenId));
		if (obj != null) {
			return "unknownToken " + obj.TokenId;
		}
		// The margin must be strictly less than the zone height to clash: with a 36pt zone, a 36pt
		// margin passes and 35.5pt fails.
		if (!zones.Any((ChangePolicyReservedZone z) => z.Edge == stamp.Edge && stamp.MarginPt < z.HeightPt)) {
			return null;
		}
		return "inReservedZone";
	}

	private static bool IsBlank(char c) {
		// A U+FEFF counts as blank even though char.IsWhiteSpace rejects it, while a U+0085 does
		// not count as blank, so a stamp holding one is not "empty".
		return char.IsWhiteSpace(c) && c != '\u0085' || c == '\ufeff';
	}

	/// <summary>
	/// One thing wrong with the pack, and where to find it: which series and which
	/// stamp, not only that one exists.
	/// </summary>
	/// <remarks>
	/// <see cref="Detail" /> is the mistake without its locator, and <see cref="Key" />
	/// is the part of it that says which kind of mistake it is.
	/// </remarks>
	public sealed record Problem(
		string Path,
		string Item,
		string Detail) {

		/// <summary>
		/// The machine-readable name for the mistake: "unknownToken", "twoNumbers", …
		/// This is <see cref="Detail" /> up to its first space.
		/// </summary>
		public string Key =>
			Detail.Split(' ')
				[0];

		public override string ToString() {
			return Item + ": " + Detail;
		}
	}
}
