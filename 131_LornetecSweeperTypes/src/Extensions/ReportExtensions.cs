/*
 * Converts sweeper engine objects to and from transport DTOs: resource paths, cleaning actions,
 * password resolvers, metadata entries, issues, and scan and cleaning reports. The report
 * conversions are built from the smaller mappers: paths become arrays of segment ids, entries
 * become metadata DTOs, and issues pass through the issue mapper. For two issue kinds, that mapper
 * writes a readable message from sorted metadata kind names. The class also works out
 * tracked-change and comment flags from report entries. All members are static, and the one shared
 * field is a compiled regex.
 */
using System.Text.RegularExpressions;

using Lornetec.Metadata.WebHost;
using Lornetec.Sweeper.Engine;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Sweeper.Types.Transport;
using CleaningActionDto = Lornetec.Sweeper.Types.Transport.CleaningActionDto;

namespace Lornetec.Sweeper.Types.Extensions;

public static class ReportExtensions
{
	/// <summary>
	/// Matches a lowercase letter or digit followed by an uppercase letter, so replacing with "$1
	/// $2" turns FooBar into "Foo Bar"; runs of capitals such as "ABc" are not split.
	/// </summary>
	private static readonly Regex CamelCaseBoundary = new(
		"([a-z0-9])([A-Z])",
		RegexOptions.Compiled);

	/// <summary>
	/// Keeps the order that ToList yields, and ToPath turns such a sequence back into a path.
	/// </summary>
	public static string[] ToDto(this ResourcePath path) =>
		path.ToList().Select(p => p.Id).ToArray();

	public static ResourcePath ToPath(this IEnumerable<string> path) =>
		ResourcePath.From(path);

	/// <summary>
	/// Only StringReplace carries a Value; the other kinds leave it unset, and unknown subtypes
	/// throw.
	/// </summary>
	public static CleaningActionDto ToDto(this CleaningAction action) =>
		action switch
		{
			CleaningAction.Preserve =>
				new CleaningActionDto
					{ Action = ECleaningActionKind.Preserve },
			CleaningAction.Remove =>
				new CleaningActionDto { Action = ECleaningActionKind.Remove },
			CleaningAction.StringReplace(var value) =>
				new CleaningActionDto
					{ Action = ECleaningActionKind.StringReplace, Value = value },
			CleaningAction.ImageReplace =>
				new CleaningActionDto { Action = ECleaningActionKind.ImageReplace },
			CleaningAction.Flatten =>
				new CleaningActionDto { Action = ECleaningActionKind.Flatten},
			var other => throw new ArgumentOutOfRangeException(
				nameof(action),
				other,
				"Unexpected Action kind")
		};

	/// <summary>
	/// A StringReplace with a null Value becomes an empty string, so a round trip gives "" rather
	/// than null.
	/// </summary>
	public static CleaningAction ToAction(this CleaningActionDto cleaningActionDto) =>
		cleaningActionDto.Action switch
		{
			ECleaningActionKind.Preserve => new CleaningAction.Preserve(),
			ECleaningActionKind.Remove => new CleaningAction.Remove(),
			ECleaningActionKind.StringReplace =>
				new CleaningAction.StringReplace(cleaningActionDto.Value ?? ""),
			ECleaningActionKind.ImageReplace => new CleaningAction.ImageReplace(),
			ECleaningActionKind.Flatten => new CleaningAction.Flatten(),
			_ => throw new ArgumentOutOfRangeException(
				nameof(cleaningActionDto),
				cleaningActionDto,
				"Unexpected Action kind")
		};

	public static IPasswordResolver ToPasswordResolver(
		this PasswordResolverDto resolverDto
	)
	{
		var policy = new PasswordResolver();
		// Entries are assigned in the order given, so for a repeated path the last assignment is
		// the final one made.
		foreach (var p in resolverDto.Passwords)
		{
			policy[p.Path.ToPath()] = p.Password;
		}
		return policy;
	}

	/// <summary>
	/// An EmptyProperty sends only its kind, and a NoteProperty's Name is sent as Author.
	/// </summary>
	public static MetadataDto ToDto(this MetadataEntry entry) =>
		entry switch
		{
			MetadataEntry.EmptyProperty _ =>
				new MetadataDto { Kind = entry.Kind.ToDto() },
			MetadataEntry.TextProperty p =>
				new MetadataDto { Kind = entry.Kind.ToDto(), Value = p.Value },
			MetadataEntry.KeyValueProperty p =>
				new MetadataDto
					{ Kind = p.Kind.ToDto(), Key = p.Key, Value = p.Value },
			MetadataEntry.NoteProperty p => new MetadataDto
			{
				Kind = p.Kind.ToDto(),
				Author = p.Name,
				Date = p.Date
			},
			var other => throw new ArgumentOutOfRangeException(
				nameof(entry),
				other,
				"Unexpected MetadataEntry type.")
		};

	/// <summary>
	/// Private and used as a method group when cleaning report entries are grouped.
	/// </summary>
	private static CleanEntryDto ToDto(this CleanItem cleanItem) =>
		new()
		{
			Metadata = cleanItem.Entry.ToDto(),
			Action = cleanItem.Action.ToDto()
		};

	/// <summary>
	/// Most cases go through IssueDto.From; MipAccessDenied builds the DTO directly because it must
	/// carry Owner. The "{ } other" arm does not match null, so a null Issue raises the switch
	/// expression's own no-match exception instead of ArgumentException.
	/// </summary>
	public static IssueDto ToDto(this IssueItem issue) =>
		issue.Issue switch
		{
			Issue.PasswordRequired =>
				IssueDto.From(issue.Resource.ToDto(), EIssueKind.PasswordRequired),
			Issue.PasswordInvalid =>
				IssueDto.From(issue.Resource.ToDto(), EIssueKind.PasswordInvalid),
			Issue.LoadFailure p => IssueDto.From(
				issue.Resource.ToDto(),
				EIssueKind.LoadError,
				p.Message),
			Issue.UnsupportedFile =>
				IssueDto.From(issue.Resource.ToDto(), EIssueKind.UnsupportedFile),
			Issue.IsSignedPdf =>
				IssueDto.From(issue.Resource.ToDto(), EIssueKind.SignedDocument),
			Issue.ImproperRedaction =>
				IssueDto.From(issue.Resource.ToDto(), EIssueKind.ImproperRedaction),
			Issue.IncompleteCheck p => IssueDto.From(
				issue.Resource.ToDto(),
				EIssueKind.IncompleteCheck,
				p.ToMessage()),
			Issue.LimitedPolicySupport p =>IssueDto.From(
				issue.Resource.ToDto(),
				EIssueKind.LimitedPolicySupport,
				p.ToMessage()),
			Issue.EngineFailure p =>IssueDto.From(
				issue.Resource.ToDto(),
				EIssueKind.EngineError,
				p.Message),
			Issue.MipUnavailable =>
				IssueDto.From(issue.Resource.ToDto(), EIssueKind.MipUnavailable),
			Issue.MipSignInRequired =>
				IssueDto.From(issue.Resource.ToDto(), EIssueKind.MipSignInRequired),
			Issue.MipConsentRequired =>
				IssueDto.From(issue.Resource.ToDto(), EIssueKind.MipConsentRequired),
			Issue.MipAccessDenied p => new IssueDto
			{
				Path = issue.Resource.ToDto().ToList(),
				Issue = EIssueKind.MipAccessDenied,
				Owner = p.Owner
			},
			Issue.MipTransient =>
				IssueDto.From(issue.Resource.ToDto(), EIssueKind.MipTransient),
			Issue.MipUnsupported =>
				IssueDto.From(issue.Resource.ToDto(), EIssueKind.MipUnsupported),
			Issue.MipProtectionRemoved =>
				IssueDto.From(issue.Resource.ToDto(), EIssueKind.MipProtectionRemoved),
			{ } other => throw new ArgumentException($"Unexpected issue type: {other.GetType().Name}")
		};

	private static string ToMessage(this Issue.IncompleteCheck check) =>
		$"Some checks could not be completed, " +
		$"so affected content may not have been detected: {check.Kinds.ToSentence()}.";

	/// <summary>
	/// Remove is handled by its own branch because ToActionVerb throws for it; any other requested
	/// action means the metadata was removed instead.
	/// </summary>
	private static string ToMessage(this Issue.LimitedPolicySupport policy) =>
		policy.RequestedAction == CleaningActionKind.Remove
			? $"Some metadata could not be removed and remains in the file: {policy.Kinds.ToSentence()}."
			: $"Some metadata could not be {policy.RequestedAction.ToActionVerb()} and was instead removed: {policy.Kinds.ToSentence()}.";

	/// <summary>
	/// Remove has no verb here and reaches the throwing arm.
	/// </summary>
	private static string ToActionVerb(this CleaningActionKind action) =>
		action switch
		{
			CleaningActionKind.Preserve => "preserved",
			CleaningActionKind.StringReplace => "replaced",
			CleaningActionKind.ImageReplace => "replaced",
			CleaningActionKind.Flatten => "flattened",
			var other => throw new ArgumentOutOfRangeException(
				nameof(action),
				other,
				"Unexpected requested action")
		};

	/// <summary>
	/// Sorts by enum order, not alphabetically: with A declared before B, the set {B, A} gives "A,
	/// B". Each name is then split at camel-case boundaries.
	/// </summary>
	private static string ToSentence(this IReadOnlyCollection<MetadataKind> kinds) =>
		string.Join(", ", kinds.OrderBy(k => k).ToList().Select(k => CamelCaseBoundary.Replace(k.ToString(), "$1 $2")));

	/// <summary>
	/// Scan files already come as one group per file, so no grouping is needed, unlike the cleaning
	/// report below.
	/// </summary>
	public static ScanReportDto ToDto(this ScanReport report) =>
		new()
		{
			Entries = report.Files
				.Select(
					f => new ScanEntriesDto
					{
						Path = f.Resource.ToDto().ToList(),
						Entries = f.Metadata.Select(m => new ScanEntryDto(m.ToDto()))
							.ToList()
					}
				).ToList(),
			Issues = report.Issues.Select(ToDto).ToList()
		};

	public static CleaningReportDto ToDto(this CleaningReport report)
	{
		// Groups flat entries by resource using ResourcePath equality; each group gets one DTO, in
		// the order its resource first appears.
		var cleanEntries = report.Entries
			.GroupBy(e => e.Resource)
			.Select(
				g => new CleanEntriesDto
				{
					Path = g.Key.ToDto().ToList(),
					Entries = g.Select(ToDto).ToList()
				}
			);
		return new CleaningReportDto
		{
			Entries = cleanEntries.ToList(),
			Issues = report.Issues.Select(ToDto).ToList()
		};
	}


	public static (bool hasChange, bool hasComments) SendGateFlags(this ScanReport report) =>
		FlagsFor(report.Entries.Select(e => e.Entry));

	public static (bool hasChange, bool hasComments) SendGateFlags(this CleaningReport report) =>
		FlagsFor(report.Entries.Select(e => e.Entry));

	private static (bool hasChange, bool hasComments) FlagsFor(IEnumerable<MetadataEntry> entries)
	{
		// The kinds are materialised once so that the two Any checks do not enumerate the source
		// twice.
		var kinds = entries.Select(e => e.Kind).ToList();
		return (
			kinds.Any(k => k.IsTrackedChanges()),
			kinds.Any(k => k.IsComments()));
	}

	public static bool HasMetadataKind(
		this CleaningReportDto report,
		EMetadataKind kind)
	{
		// True when any entry in any group has the given kind; a report with no entries gives
		// false.
		return report.Entries.Any(group => group.Entries.Any(e => e.Metadata.Kind == kind));
	}
}
