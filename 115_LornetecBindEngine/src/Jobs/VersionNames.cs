using Lornetec.Bind.Engine.Operations;
using Lornetec.Bind.Types;
using System.Globalization;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Lornetec.Bind.Engine.Jobs;


internal static partial class VersionNames
{
	/// Recognised as versioning by looking for one of these at either end of a title (after normalisation)...
	private static readonly HashSet<string> StemWords = ["amended", "revised", "updated", "corrected"];

	/// ... or for a number preceded by one of these words
	private static readonly HashSet<string> VerbPhraseWords = ["v", "ver", "version", "rev", "revision"];

	/// what's left after that series of operations, plus the rank (most recent = biggest number)
	private record Rank(string Stem, int Version);

	/// Strips versioning words from both ends of a title, leaving its stem and the highest version seen.
	private static Rank RankFor (string title)
	{
		// lower case it all
		var words = GeneratedRegex().Split(title.ToLowerInvariant())
			// remove empty runs from the ends/sides
			.Where(w => w.Length > 0)
			.ToList();
		// Titles with no versioning rank 1, and a stem word alone counts as 2.
		var version = 1;

		// Returns true only when it stripped something. The caller retries the end first and tries
		// the start only when the end yields nothing, until neither end changes. For example,
		// "report v3 amended" gives stem "report" and version 3.
		bool Loop (bool end)
		{
			// consider the first or last item (depending on where we're up to...)
			var word = From(0);
			if (word == null)
				return false;

			// recognise a stem word
			// e.g.   "blah blah amended"
			//        "blah blah amended v2"
			if (StemWords.Contains(word))
			{
				// strip it off
				return Next(1, 2);
			}
			else if (VersionOnlyRegex().Match(word) is { Success: true } m)
			{
				// they've fused "v2" into one word
				// likely in something like:  "blah blah v2"
				return Next(1, int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture));
			}
			else
			{
				string? a;
				string? b;
				if (end)
				{
					// on the end, unshift the current thing, consider prefix thing
					// e.g.  "blah blah v 2"
					//             ^   ^
					//            b    a
					a = From(1);
					b = word;
				}
				else
				{
					// at the start, consider a prefix, shift
					// e.g.  "v 2 blah blah"
					//        ^ ^
					//        a b
					a = word;
					b = From(1);
				}
				// The && chain short-circuits, so Next removes the two words only once both are
				// confirmed.
				return (a != null && b != null && VerbPhraseWords.Contains(a) && NumberRegex().IsMatch(b) && Next(2, int.Parse(b, CultureInfo.InvariantCulture)));
			}

			string? From (int i) => i < words.Count ? words[end ? words.Count - 1 - i : i] : null;
			bool Next (int n, int v)
			{
				// Removes n words from whichever end is being examined.
				words.RemoveRange(end ? words.Count - n : 0, n);
				version = Math.Max(version, v);
				return true;
			}
		}

		while (Loop(true) || Loop(false));
		return new Rank(String.Join(' ', words), version);
	}

	private static bool GreaterThanOrEqual (Rank a, Rank b)
	=> a.Version >= b.Version;

	/// Among <paramref name="candidates"/> whose title, once normalised, has the same stem as
	/// <paramref name="title"/> and a version number no greater than <paramref name="title"/>'s,
	/// the one with the largest version number (the first of them on a tie), or null when there is
	/// no such candidate or <paramref name="title"/> has an empty stem.
	public static T? LaterVersionOf<T>(string title, IEnumerable<T> candidates, Func<T, string> titleOf)
	where T : class
	{
		var own = RankFor(title);
		// A title made only of versioning words, or an empty one as for a missing title, would
		// otherwise match every other such title.
		if (own.Stem.Length == 0)
			return default;

		(T entry, Rank rank)? best = null;
		foreach (var candidate in candidates)
		{
			var r = RankFor(titleOf(candidate));
			// Equal ranks qualify, so a title ranked the same still counts as an earlier version.
			if (r.Stem != own.Stem || !GreaterThanOrEqual(own, r))
				continue;
			// Replaces only on a strictly higher version, which keeps the first candidate on ties.
			if (!best.HasValue || (GreaterThanOrEqual(r, best.Value.rank) && !GreaterThanOrEqual(best.Value.rank, r)))
				best = (candidate, r);
		}

		return best?.entry;
	}

	/// One offer per <paramref name="added"/> document that has a title-mate among
	/// <paramref name="earlier"/> and a file with a known hash: adopting the added document's file
	/// as the next version of that earlier document.
	public static List<VersionOfferDto> Offers(IReadOnlyList<JsonObject> earlier, IEnumerable<JsonObject> added)
	=> added.SelectMany(d =>
	{
		if (LaterVersionOf(MatterJson.Str(d, "title") ?? "", earlier, e => MatterJson.Str(e, "title") ?? "") is not { } older)
			return [];
		// Only the added document's first version entry supplies the file.
		return (MatterJson.Objects(d, "versions").FirstOrDefault() is { } fileOfAdded
			&& MatterJson.Str(fileOfAdded, "sha256") is { } fileSha256
				? [new VersionOfferDto
				{
					DocumentId = MatterJson.Str(d, "id"),
					Title = MatterJson.Str(d, "title"),
					OfDocumentId = MatterJson.Str(older, "id"),
					OfTitle = MatterJson.Str(older, "title"),
					Adopt = new()
					{
						SourceVersion = MatterJson.Objects(older, "versions").Select(v => MatterJson.Int(v, "version") ?? 1).DefaultIfEmpty(0).Max() + 1,
						Sha256 = fileSha256,
						Format = MatterJson.Str(fileOfAdded, "format"),
						// only carried when the document record has a positive page count
						PageCount = MatterJson.Int(d, "pageCount") is > 0 and var pageCount ? pageCount : null,
					},
				}]
			: []);
	}).ToList();

	/// <summary>
	/// At most nine digits keeps int.Parse below int.MaxValue.
	/// </summary>
	[GeneratedRegex("^[0-9]{1,9}$")]
	private static partial Regex NumberRegex();

	[GeneratedRegex("^(?:v|ver|rev)([0-9]{1,9})$")]
	private static partial Regex VersionOnlyRegex();

	[GeneratedRegex(@"[^\p{L}\p{N}]+")]
	private static partial Regex GeneratedRegex();
}
