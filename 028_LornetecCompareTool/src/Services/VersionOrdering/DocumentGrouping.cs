using System.Text.RegularExpressions;
using Lornetec.Dms.InputFile;
using static Lornetec.CompareTool.Services.VersionOrdering.FileNameLexer;

namespace Lornetec.CompareTool.Services.VersionOrdering;

/// <summary>
/// Partitions a batch into document groups — the set of files that are revisions of one underlying
/// document — using identity signals in a strict precedence: DMS identity, full lexed file name,
/// name identity tokens, name before a version marker, declared document number, numeric series,
/// then singletons. Non-DMS files whose name identity matches a single DMS group are folded into
/// that group before the filename passes run.
/// </summary>
public static class DocumentGrouping
{
    /// <summary>A declared document number — `NNNN-NNNN-NNNN`, optionally followed by a `_N` run counter.</summary>
    private static readonly Regex DocumentNumber = new(
        @"(?<![0-9])(?<number>[0-9]{4}-[0-9]{4}-[0-9]{4})(?:_[0-9]+)?(?![0-9])",
        RegexOptions.CultureInvariant, TimeSpan.FromMilliseconds(250));
    private static readonly Regex Markup = new(
        @"^(?<tags>\s*(?:\[[^\[\]]*\]\s*)*)(?:(?-i:(?:[A-Z][\w'.&-]*|&)\s+){0,3}comments\s+(?:to|on)|markup\s+of|redline\s+of)\s+",
        RegexOptions.CultureInvariant | RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));

    private static readonly Regex DraftComparison = new(@"\[\s*[A-Z]{2,}(?:\s+[A-Z]{2,})+\s*\]",
        RegexOptions.CultureInvariant, TimeSpan.FromMilliseconds(250));

    /// <summary>A file whose name, after optional bracketed tags, starts with "comments to/on"
    /// (preceded by up to three capitalised words), "markup of" or "redline of".</summary>
    internal static bool IsFirmMarkup(IInputFile file) => Markup.IsMatch(file.DisplayFileName.WithoutExt);

    /// <summary>
    /// Keeps the leading bracketed tags and drops only the markup phrase, so "[X] Comments to Y"
    /// becomes "[X] Y".
    /// </summary>
    internal static string WithoutMarkupPrefix(string name) => Markup.Replace(name, "${tags}");

    /// <summary>The single markup file of the batch together with the single original that declares
    /// the same document number; bracketed draft-comparison names and other markups are never the
    /// original. Null unless both are unique.</summary>
    internal static (IInputFile Markup, IInputFile Original)? MarkupAndItsOriginal(IReadOnlyList<IInputFile> files)
    {
        var markups = files.Where(f => IsFirmMarkup(f)).ToList();
        // More than one markup, or none, leaves the pairing ambiguous, so nothing is paired.
        if (markups is not [var markup])
            return null;
        // A markup never counts as its own original, and a name holding a bracketed run of two or
        // more upper-case words is taken as a draft comparison rather than the original.
        var originals = files.Where(f => !IsFirmMarkup(f) && !DraftComparison.IsMatch(f.DisplayFileName.WithoutExt)
                                         && SameDocumentTurn(f, markup)).ToList();
        return originals is [var original] ? (markup, original) : null;
    }

    /// <summary>Both files declare one and the same document number instance.</summary>
    internal static bool SameDocumentTurn(IInputFile a, IInputFile b)
    {
        // Compares the whole match, run counter included, so "NNNN-NNNN-NNNN_1" and
        // "NNNN-NNNN-NNNN_2" are different turns.
        var number = OnlyDeclaredName(a, m => m.Value);
        return number != null && number == OnlyDeclaredName(b, m => m.Value);
    }

    public static IReadOnlyList<DocumentGroup> Group(IReadOnlyList<IInputFile> files)
    {
        ArgumentNullException.ThrowIfNull(files);
        var remaining = files.ToList();
        var groups = new List<DocumentGroup>();

        // First, group by explicit DMS identity — the strongest evidence.
        AddDocumentGroups(remaining, groups, IdentityEvidence.DmsDocument, WorkspaceDocumentKey);

        // Runs after the DMS pass so that only DMS groups exist to fold into, and before the
        // filename passes so that revisions without a DMS identity join their DMS document instead
        // of forming a rival group of their own.
        MergeFilenameRevisionsIntoDmsGroups(remaining, groups);

        AddDocumentGroups(remaining, groups, IdentityEvidence.IdenticalName, FullNameKey);
        AddDocumentGroups(remaining, groups, IdentityEvidence.NameWithoutOrderTokens, IdentityKey);
        AddDocumentGroups(remaining, groups, IdentityEvidence.NameBeforeVersion, NameBeforeVersionKey);
        AddDocumentGroups(remaining, groups, IdentityEvidence.DocumentNumber, DocumentNumberIdentityKey);
        AddDocumentGroups(remaining, groups, IdentityEvidence.NumericSeries, NumericSeriesKey);
        // Whatever no pass claimed becomes a one-file group, so every input file ends up in
        // exactly one group.
        groups.AddRange(remaining.Select(f => new DocumentGroup(IdentityEvidence.None, [f])));
        return groups;
    }

    /// <summary>Adds the grouping of <paramref name="remaining"/> by <paramref name="keySelector"/>
    /// (null excludes a file) and removes every grouped file from <paramref name="remaining"/>. Shared
    /// by each identity-evidence pass.</summary>
    private static void AddDocumentGroups(List<IInputFile> remaining, List<DocumentGroup> groups,
        IdentityEvidence evidence, Func<IInputFile, string?> keySelector)
    {
        var byKey = new Dictionary<string, List<IInputFile>>(StringComparer.Ordinal);
        foreach (var file in remaining)
        {
            var key = keySelector(file);
            if (key is null) continue;
            if (!byKey.TryGetValue(key, out var members))
                byKey[key] = members = [];
            members.Add(file);
        }

        foreach (var members in byKey.Values)
        {
            // A key held by one file is not evidence of a shared document, so that file stays in
            // remaining for the weaker passes.
            if (members.Count < 2)
                continue;
            // Outside the DMS pass, files that name different DMS documents or carry different DMS
            // numbers are not one document; they are left for the later passes.
            if (evidence == IdentityEvidence.DmsDocument || (!HasVariedDmsDocuments(members) && !HasVariedDmsNumbers(members)))
            {
                groups.Add(new DocumentGroup(evidence, members));
                foreach (var member in members)
                    remaining.RemoveAt(remaining.FindIndex(candidate => ReferenceEquals(candidate, member)));
            }
        }
    }

    /// <summary>
    /// Folds non-DMS files into a DMS group when their name identity key (then, failing that, their
    /// name before the version marker) equals the group's single key, no other DMS group carries the
    /// same key, the combined files have distinct filename versions and they do not span different
    /// DMS numbers.
    /// </summary>
    private static void MergeFilenameRevisionsIntoDmsGroups(List<IInputFile> remaining, List<DocumentGroup> groups)
    {
        foreach (var (evidence, key) in new (IdentityEvidence Evidence, Func<IInputFile, string?> Key)[]
        {
            (IdentityEvidence.NameWithoutOrderTokens, IdentityKey), (IdentityEvidence.NameBeforeVersion, NameBeforeVersionKey)
        })
        {
            // Labels are taken once per key pass, from the groups as they stand before any fold in
            // that pass; a fold in the first pass still changes what the second pass sees.
            var labelledGroups = groups
                .Select((group, index) => (index, label: group.Evidence == IdentityEvidence.DmsDocument ? SingleValue(group.Files, key) : null))
                .Where(g => g.label != null)
                .ToList();
            foreach (var (index, label) in labelledGroups)
            {
                // A key shared by several DMS groups cannot tell which of them a file belongs to.
                if (labelledGroups.Count(g => g.label == label) > 1)
                    continue;
                // Only files without a DMS identity are folded in; a file naming a DMS document
                // that the DMS pass left ungrouped stays for the later passes.
                var singletons = remaining.Where(file => WorkspaceDocumentKey(file) is null && key(file) == label).ToList();
                var allFiles = groups[index].Files.Concat(singletons).ToList();
                // Folding is abandoned when two files would share a filename version, because the
                // combined group could then not be put into one revision order.
                if (singletons.Count == 0 || !GroupOrderer.HasDistinctFilenameVersions(allFiles) || HasVariedDmsNumbers(allFiles))
                    continue;
                // The group's evidence becomes the filename key that justified the fold, so it no
                // longer reads as pure DMS identity.
                groups[index] = new DocumentGroup(evidence, allFiles);
                foreach (var single in singletons)
                    remaining.RemoveAt(remaining.FindIndex(candidate => ReferenceEquals(candidate, single)));
            }
        }
    }

    /// <summary>The one value <paramref name="key"/> gives for every file, or null when the files
    /// disagree or the value is null.</summary>
    private static string? SingleValue(IReadOnlyList<IInputFile> files, Func<IInputFile, string?> key)
    {
        var values = files.Select(key).Distinct(StringComparer.Ordinal).ToList();
        // A null from the key counts as a distinct value, so a group where some files lack the key
        // gets no label.
        return values is [{ } value] ? value : null;
    }

    private static bool HasVariedDmsDocuments(IReadOnlyList<IInputFile> files) => HasDistinctValues(files, WorkspaceDocumentKey);

    private static bool HasVariedDmsNumbers(IReadOnlyList<IInputFile> files) => HasDistinctValues(files, DmsNumberOf);

    internal static string? DmsNumberOf(IInputFile file) => Lex(file).FirstOrDefault(t => t.Type == TokenType.DmsNumber).Text;

    // More than one distinct non-null key.
    private static bool HasDistinctValues(IReadOnlyList<IInputFile> files, Func<IInputFile, string?> key) =>
        files.Select(key).Where(k => k is not null).Distinct(StringComparer.Ordinal).Count() > 1;

    /// <summary>Grouping key of a declared number instance — its run counter stripped, so
    /// "NNNN-NNNN-NNNN_1" groups with bare numbers — or null when the file carries no instance or
    /// its instances disagree.</summary>
    private static string? DocumentNumberIdentityKey(IInputFile a)
    {
        // The run counter is dropped here, unlike in SameDocumentTurn, so every run of one number
        // groups together.
        var number = OnlyDeclaredName(a, m => m.Groups["number"].Value);
        return number is null ? null : "number\u001f" + number;
    }

    /// <summary>The single declared value <paramref name="pattern"/> reads from the file stem, or
    /// null — without any declaration, or with disagreeing ones.</summary>
    private static string? OnlyDeclaredName(IInputFile a, Func<Match, string> pattern)
    {
        // A stem repeating the same number still yields one name, since duplicates are removed
        // before the count.
        var names = DocumentNumber.Matches(a.DisplayFileName.WithoutExt).Select(pattern).Distinct().ToList();
        return names is [var name] ? name : null;
    }

    /// <summary>
    /// The scope is part of the key, so equal document ids in different scopes stay apart; an empty
    /// id gives no key.
    /// </summary>
    private static string? WorkspaceDocumentKey(IInputFile a) => a is IDmsInputFile { DocumentId: { Length: > 0 } id } dms
        ? string.Join("\u001f", "dms", dms.DocumentScope, id)
        : null;

    /// <summary>Every lexed token of the file name, lowercased.</summary>
    private static string? FullNameKey(IInputFile file)
    {
        var tokens = Lex(file);
        return tokens.Count == 0
            ? null
            : "name\u001f" + string.Join("\u001f", tokens.Select(t => t.Text.ToLowerInvariant()));
    }

    private static string? IdentityKey(IInputFile file) => IdentityKeyOfTokens(Lex(file));

    /// <summary>The identity key of a lexed stem, or null without identity tokens.</summary>
    internal static string? IdentityKeyOf(string stem) => IdentityKeyOfTokens(FileNameLexer.Lex(stem));

    /// <summary>Whether the files name different DMS documents, carry different DMS numbers or
    /// declare different document numbers.</summary>
    internal static bool SpansDistinctDocuments(IReadOnlyList<IInputFile> files) =>
        HasVariedDmsDocuments(files) || HasVariedDmsNumbers(files) || HasDistinctValues(files, DocumentNumberIdentityKey);

    private static string? IdentityKeyOfTokens(IReadOnlyList<FileNameToken> tokens)
    {
        if (!tokens.Any(t => t.IsIdentity))
            return null;
        // Document-kind and initial words are kept in the key only once at least one real identity
        // token is present.
        var identity = tokens.Where(t => t.IsIdentity);
        return "identity\u001f" + string.Join("\u001f", identity.Select(t => t.Text.ToLowerInvariant()));
    }

    private static string? NameBeforeVersionKey(IInputFile a)
    {
        var tokens = Lex(a);
        var versionIndex = tokens.ToList().FindIndex(t => t.Type is TokenType.Revision or TokenType.Version);
        // Zero means the version marker comes first and leaves no name before it; minus one means
        // no marker at all.
        if (versionIndex <= 0)
            return null;
        var name = tokens.Take(versionIndex).Where(t => t.IsIdentity).ToList();
        // At least two identity tokens are required, so one generic word before a version does not
        // merge unrelated files.
        return name.Count(t => t.IsIdentity) < 2
            ? null
            : "before-version\u001f" + string.Join("\u001f", name.Select(t => t.Text.ToLowerInvariant()));
    }

    /// <summary>Groups files that carry no version marker by their identity tokens.</summary>
    private static string? NumericSeriesKey(IInputFile a)
    {
        var tokens = Lex(a);
        // Any version, date or status signal excludes the file, so this pass only joins files
        // whose names carry none of them.
        if (tokens.Any(t => t.Type is TokenType.Revision or TokenType.Version
                or TokenType.Date or TokenType.OrderWord or TokenType.DmsTagVersion))
            return null;
        var names = tokens.Where(t => t.IsIdentity).Select(t => t.Text.ToLowerInvariant()).ToList();
        return names.Count == 0
            ? null
            : "series\u001f" + string.Join("\u001f", names);
    }

    internal static IReadOnlyList<FileNameToken> Lex(IInputFile file) => FileNameLexer.Lex(file.DisplayFileName.WithoutExt);
}
