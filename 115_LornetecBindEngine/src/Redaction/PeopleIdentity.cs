using System.Globalization;
using System.Runtime.CompilerServices;
using Lornetec.Bind.Text;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Redaction;

/// <summary>
/// Redaction's names-and-mentions layer. It resolves the person names found in scanned documents into people with
/// stable "person-N" ids. On each update it reports which people were added, removed or merged into another.
/// </summary>
internal sealed class PeopleIdentity
{
    private List<Person> people = [];
    private int counter = 0;

    /// <summary>One person redaction knows about, keyed by its "person-N" id, with the match keys it was found
    /// under and the DTO that describes it.</summary>
    internal sealed record Person(
        string  Id,
        IReadOnlySet<string> Keys,
        PersonDto Dto,
        bool Resolved,
        string? Name
    );
    /// <summary>
    /// Update and Reset replace the list rather than changing it, so a reference taken earlier
    /// keeps the previous set.
    /// </summary>
    public IReadOnlyList<Person> Persons => this.people;

    /// <summary>Bumps whenever an update changes the person set in a way that matters to redaction.</summary>
    public int Revision { get; private set; }

    /// <summary>Whether an update has run since the last reset.</summary>
    public bool Resolved { get; private set; } = false;

    /// Drops accumulated identity, revision included.
    public void Reset()
    {
        this.people = [];
        this.counter = 0;
        this.Revision = 0;
        this.Resolved = false;
    }

    /// <summary>
    /// Resolves the person groups in <paramref name="documents"/> into candidates for <see cref="Update"/>.
    /// </summary>
    public static List<Candidate> Resolve(IReadOnlyList<ScannedDocument> documents)
    {
        // Pages assemble in document order; only scanned languages and pages above the OCR floor take part.
        var resolution = EntityResolver.Resolve(
            documents
                .Where(d => SuggestRun.Scans(d.Document.Language))
                .SelectMany(d => d.Document.Pages
                    .Where(p => !SuggestRun.BelowOcrFloor(p))
                    .Select(p =>
                        new SuggestPage(d.Document.Ref, p, [.. d.Spans.Where(s => s.Page == p.Page)])))
                .ToList(),
            new SuggestCoverage(Array.Empty<string>(), false, true),
            false,
            null);

        // Mentions grouped by the group they were resolved into.
        var mentionsById = resolution.Mentions.ToLookup(m => m.GroupId, StringComparer.Ordinal);

        var candidates = new List<Candidate>();
        foreach (var group in resolution.Grouping.Groups.Where(g => g.Category == SuggestionCategory.Person))
        {
            var mentions = mentionsById[group.Id].ToList();
            // Groups with no mention, or whose first mention is of a firm, yield no candidate.
            if (mentions.Count == 0 || mentions[0].OfFirm)
                continue;

            // Every suggested text of the group together with its variants, each once.
            var forms = group.Suggestions.SelectMany(s => s.Variants.Prepend(s.Text)).Distinct(StringComparer.Ordinal).ToList();

            // Given and surname words when a mention resolved to a person; otherwise only a surname, when the first
            // sighting was one.
            var named = mentions.Any(m => m.Person != null);
            var (given, surname) = named
                ? EntityResolver.NameParts(group.Label)
                : (null, mentions[0].OfSurname ? group.Label : null);
            // Id stays empty here; Update fills in the person's id.
            var dto = new PersonDto
            {
                Id = "",
                Label = group.Label,
                Given = given,
                Surname = surname,
                Forms = forms,
                // Every document once, in order of first mention.
                Documents = [.. mentions.Select(m => PeopleIndex.DocumentOf(m.Occurrence.Document.DocumentId)).Distinct(StringComparer.Ordinal)],
            };

            var keys = forms.Select(HitText.Key).ToHashSet(StringComparer.Ordinal);
            candidates.Add(new Candidate(dto, keys, Resolved: named, group.Name));
        }
        return candidates;
    }

    /// <summary>
    /// Candidate order matters, since an earlier candidate claims an overlapping person before a
    /// later one can.
    /// </summary>
    public PeopleChangedDto? Update(IReadOnlyList<Candidate> candidates)
    {
        // A candidate whose keys overlap an existing person takes that person's id; further overlapping people are
        // merged into it. "already" is every id claimed this pass, so no person is claimed twice.
        var already = new HashSet<string>(StringComparer.Ordinal);
        var added = new List<string>();
        var merged = new List<PersonMergeDto>();
        var next = new List<Person>();

        foreach (var candidate in candidates)
        {
            // Only people no earlier candidate has claimed can match, lowest number first. If
            // person-2 and person-10 both share a key with the candidate, it keeps person-2 and
            // person-10 is merged into it.
            var alike = this.people
                .Where(p => !already.Contains(p.Id) && p.Keys.Overlaps(candidate.Keys))
                .OrderBy(p => OrdinalOfPerson(p.Id))
                .ToList();
            string id;
            if (alike.Count == 0)
            {
                // The counter goes back to zero only on Reset, so an id dropped in one pass is
                // never given to a different person later.
                id = $"person-{++this.counter}";
                added.Add(id);
            }
            else
            {
                id = alike[0].Id;
                merged.AddRange(alike.Skip(1).Select(p => new PersonMergeDto { From = p.Id, Into = id }));
            }

            // Merged-away ids count as claimed too, so a later candidate that overlaps only them
            // gets a fresh id rather than reviving them.
            already.UnionWith(alike.Select(p => p.Id));
            _ = already.Add(id);
            next.Add(new Person(id, candidate.Keys,
                candidate.Dto with { Id = id }, candidate.Resolved, candidate.Name));
        }

        // People of the previous set that were neither claimed nor merged away.
        var mergedFrom = merged.Select(m => m.From).ToHashSet(StringComparer.Ordinal);
        var removed = this.people.Where(p => !already.Contains(p.Id) && !mergedFrom.Contains(p.Id)).Select(p => p.Id).ToList();

        // Only a change in count or in any person's DTO counts as a change for redaction.
        var changedForRedaction =
            next.Count != this.people.Count ||
            !this.people.Zip(next).All(x => SameForRedaction(x.First.Dto, x.Second.Dto));

        // The comparison above pairs people by position, so the same people in a different order
        // count as a change. The new set is kept even when nothing is reported.
        this.people = next;
        this.Resolved = true;
        // An unchanged pass returns null and leaves Revision as it was.
        if (!changedForRedaction)
            return null;
        return new PeopleChangedDto
        {
            Revision = ++this.Revision,
            Added = added,
            Removed = removed,
            Merged = merged,
        };
    }

    /// <summary>The number after the "person-" prefix, so "person-2" orders before "person-10".</summary>
    private static int OrdinalOfPerson(string id) =>
        int.Parse(id.AsSpan("person-".Length), CultureInfo.InvariantCulture);

    /// <summary>Whether two DTOs agree field for field, ids included.</summary>
    private static bool SameForRedaction(PersonDto a, PersonDto b) =>
        a.Id == b.Id &&
        a.Label == b.Label && a.Given == b.Given && a.Surname == b.Surname &&
        a.Forms.SequenceEqual(b.Forms) && a.Documents.SequenceEqual(b.Documents);

    internal sealed record Candidate(PersonDto Dto, IReadOnlySet<string> Keys, bool Resolved, string? Name);
}
