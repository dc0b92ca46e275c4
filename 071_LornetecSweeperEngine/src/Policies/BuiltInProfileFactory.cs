namespace Lornetec.Sweeper.Engine.Policies;

using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Factory for the three built-in profiles: Standard, Share, and Draft.
///
/// <para>Each profile's rules are derived from the MetadataInfoRegistry with per-profile overrides:
/// - Standard: All supported kinds use Info.DefaultAction, except Bookmarks, which are preserved
/// - Share: Same as Standard but tracked changes (with their authors and dates) are also preserved
/// - Draft: Same as Share but comments (with their authors and dates) and document creation data
///   are also preserved
/// </para>
/// </summary>
public static class BuiltInProfileFactory
{
    /// <summary>Identifier for the standard built-in profile.</summary>
    public const string StandardId = "built-in-standard";

    /// <summary>
    /// Returns all built-in profiles.
    /// Profiles have deterministic IDs and names.
    ///
    /// <para>
    /// Each profile gets PolicyRule entries for every kind × supported family combination,
    /// determined by the MetadataInfoRegistry. This ensures complete coverage — no runtime
    /// fallback is needed. Each kind uses its registry default action unless the profile
    /// preserves it:
    /// - Standard: Bookmarks → Preserve
    /// - Share: Bookmarks/TrackedChanges/TrackedChangesAuthor/TrackedChangesDate → Preserve
    /// - Draft: as Share, plus Comments/CommentsAuthor/CommentsDate/CreateDocumentData → Preserve
    /// </para>
    /// </summary>
    public static List<Profile> Create()
    {
        // Materializing the lazy sequence means each call builds fresh profile and rule instances.
        return Profiles().ToList();
    }

    /// <summary>
    /// Lazily yields each built-in profile, building rules on demand.
    /// </summary>
    private static IEnumerable<Profile> Profiles()
    {
        // The yield order fixes the list order. Each later profile preserves a superset of the
        // kinds the earlier one preserves.
        yield return CreateProfile(
            StandardId,
            "Standard Clean",
            MetadataKind.Bookmarks);
        yield return CreateProfile(
            "built-in-share",
            "Clean Share",
            MetadataKind.Bookmarks,
            MetadataKind.TrackedChanges,
            MetadataKind.TrackedChangesAuthor,
            MetadataKind.TrackedChangesDate);
        yield return CreateProfile(
            "built-in-draft",
            "Clean Draft",
            MetadataKind.Bookmarks,
            MetadataKind.TrackedChanges,
            MetadataKind.TrackedChangesAuthor,
            MetadataKind.TrackedChangesDate,
            MetadataKind.Comments,
            MetadataKind.CommentsAuthor,
            MetadataKind.CommentsDate,
            MetadataKind.CreateDocumentData);
    }

    /// <summary>
    /// Builds a profile with rules derived from the registry.
    /// <paramref name="toPreserve"/> lists kinds that should be preserved (override DefaultAction).
    /// </summary>
    private static Profile CreateProfile(string id, string name, params MetadataKind[] toPreserve)
    {
        // A set makes duplicate kinds harmless and keeps the per-kind lookup below cheap.
        var preserveSet = new HashSet<MetadataKind>(toPreserve);
        return new Profile
        {
            Id = id,
            Name = name,
            Type = ProfileType.BuiltIn,
            Rules = BuildRules(preserveSet),
        };
    }

    /// <summary>
    /// Builds PolicyRule entries for every kind × supported family combination from the registry.
    /// Kinds in the preserve set use Preserve; all others use their DefaultMetadataAction
    /// (which maps to the corresponding CleaningAction variant).
    /// </summary>
    private static List<PolicyRule> BuildRules(HashSet<MetadataKind> preserveSet)
    {
        var rules = new List<PolicyRule>();

        foreach (var (kind, info) in MetadataInfoRegistry.Registry)
        {
            // Preserve overrides the registry default only for the listed kinds. A listed kind
            // that is absent from the registry produces no rules at all.
            var action = preserveSet.Contains(kind)
                ? (CleaningAction)new CleaningAction.Preserve()
                : DefaultActionForKind(info);

            // One rule is added per supported family. A kind with no supported families
            // contributes no rules.
            foreach (var family in info.SupportedFamilies)
            {
                // All families of one kind share this single action instance.
                rules.Add(new PolicyRule(family, kind, action));
            }
        }

        return rules;
    }

    /// <summary>
    /// Converts a <see cref="MetadataInfo"/>'s default action to a <see cref="CleaningAction"/>.
    /// </summary>
    public static CleaningAction DefaultActionForKind(MetadataInfo info)
    {
        // A DefaultActionKind value that is not listed falls back to Remove. For StringReplace, a
        // missing DefaultReplaceValue becomes an empty replacement string.
        return info.DefaultAction switch
        {
            CleaningActionKind.Preserve => new CleaningAction.Preserve(),
            CleaningActionKind.Remove => new CleaningAction.Remove(),
            CleaningActionKind.ImageReplace => new CleaningAction.ImageReplace(),
            CleaningActionKind.Flatten => new CleaningAction.Flatten(),
            CleaningActionKind.StringReplace => new CleaningAction.StringReplace(info.DefaultReplaceValue ?? ""),
            _ => new CleaningAction.Remove(),
        };
    }
}
