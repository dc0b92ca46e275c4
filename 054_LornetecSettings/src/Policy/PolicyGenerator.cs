using System.Globalization;
using System.Resources;
using System.Xml.Linq;
using Lornetec.Settings.Policy.Admx;
using Lornetec.Settings.Policy.Model;
using Lornetec.Settings.Policy.Plist;

namespace Lornetec.Settings.Policy;

/// <summary>
/// Aggregates generation across one or more <see cref="PolicyDefinition"/>s, so a single invocation
/// can emit every artifact the platform needs — a separate ADMX pair per definition and one combined
/// plist — without the caller having to pool the declared types.
/// </summary>
public static class PolicyGenerator
{
    /// <summary>
    /// Emits one ADMX+ADML pair for a single definition.
    /// </summary>
    /// <param name="definition">Definition describing the policy hierarchy and output namespace.</param>
    /// <param name="resourceManager">
    /// Resolves the embedder's display and explain resources used in the ADML documents.
    /// </param>
    /// <param name="cultures">
    /// Cultures to emit ADML for.
    /// </param>
    /// <returns>
    /// The generated ADMX document plus one ADML document per culture.
    /// </returns>
    public static AdmxResult GenerateAdmx(
        PolicyDefinition definition,
        ResourceManager resourceManager,
        IEnumerable<CultureInfo> cultures)
    {
        // Policies are collected once and shared by the ADMX and every ADML, so all documents
        // describe the same policy list.
        IReadOnlyList<ManagedPolicyModel> policies = PolicyCollector.Collect(definition);

        XDocument admxDocument = AdmxEmitter.EmitAdmx(definition, policies);

        // Keyed by culture, so a culture listed twice keeps only its last ADML and an empty
        // culture list yields an ADMX with no ADML documents.
        var admlByCulture = new Dictionary<CultureInfo, XDocument>();
        foreach (CultureInfo culture in cultures)
        {
            admlByCulture[culture] = AdmxEmitter.EmitAdml(definition, policies, resourceManager, culture);
        }

        return new AdmxResult(admxDocument, new System.Collections.ObjectModel.ReadOnlyDictionary<CultureInfo, XDocument>(admlByCulture));
    }

    /// <summary>
    /// Validates the cross-file references a batch's <c>&lt;using&gt;</c> declarations imply: every
    /// <c>&lt;using Namespace="..."&gt;</c> must resolve to a target namespace some definition in the
    /// same batch actually emits, and every category's <c>parentCategory</c> reference with a prefix
    /// must use either the file's own target prefix or a prefix bound by one of its
    /// <c>&lt;using&gt;</c> declarations.
    /// </summary>
    /// <param name="definitions">Batch of definitions to check — typically every <c>--definition-member</c> the caller passed.</param>
    /// <exception cref="InvalidOperationException">
    /// A <c>&lt;using&gt;</c> declaration doesn't resolve to any sibling definition in the batch,
    /// or a category's parent reference uses a prefix that is neither the target prefix nor a
    /// <c>&lt;using&gt;</c> prefix.
    /// </exception>
    public static void ValidateCrossFileReferences(IReadOnlyList<PolicyDefinition> definitions)
    {
        // Built from the whole batch before any definition is checked, so a <using> may point at a
        // definition listed later; comparison is ordinal, so namespaces must match case exactly.
        HashSet<string> knownNamespaces = new(definitions.Select(d => d.TargetNamespace), StringComparer.Ordinal);

        foreach (PolicyDefinition definition in definitions)
        {
            // Every prefix a category may legitimately name as a parent: the file's own target
            // prefix plus every prefix a <using> binds.
            HashSet<string> boundPrefixes = new(StringComparer.Ordinal) { definition.TargetPrefix };
            // Prefixes are bound before the namespace check throws, but the first unresolved
            // <using> in batch order aborts the whole validation.
            foreach (PolicyUsingRef usingRef in definition.UsingNamespaces)
            {
                boundPrefixes.Add(usingRef.Prefix);

                if (!knownNamespaces.Contains(usingRef.Namespace))
                {
                    throw new InvalidOperationException(
                        $"Definition '{definition.TargetNamespace}' references namespace " +
                        $"'{usingRef.Namespace}' via <using>, but no definition in this batch produces it.");
                }
            }

            foreach (PolicyCategory category in definition.Categories)
            {
                string? parentRef = category.ParentCategoryRef;
                if (string.IsNullOrEmpty(parentRef))
                {
                    continue;
                }

                // Only the text before the first colon is treated as the prefix; for "a:b:c" the
                // prefix checked is "a".
                int colon = parentRef.IndexOf(':');
                // A ref with no colon (-1) or with a leading colon (0) names no prefix and is
                // accepted without checking.
                if (colon <= 0)
                {
                    // No prefix to check.
                    continue;
                }

                string prefix = parentRef[..colon];
                if (!boundPrefixes.Contains(prefix))
                {
                    throw new InvalidOperationException(
                        $"Definition '{definition.TargetNamespace}' category '{category.Name}' has " +
                        $"parentCategory ref '{parentRef}', but prefix '{prefix}' is neither its " +
                        $"target prefix nor a <using> prefix.");
                }
            }
        }
    }

    /// <summary>
    /// Validates that no <paramref name="definitions"/> entry shadows another's artifacts on the
    /// two collision surfaces a multi-definition batch has.
    /// </summary>
    /// <remarks>
    /// Category short names are the first surface: Intune's ADMX importer keys on a category's
    /// short name, not its namespace. The second is <see cref="PolicyDefinition.TargetPrefix"/>:
    /// Intune's ADMX importer rejects a prefix reused by another file.
    /// </remarks>
    /// <param name="definitions">Batch of definitions to check — typically every <c>--definition-member</c> the caller passed.</param>
    /// <exception cref="InvalidOperationException">
    /// A category short name or a <see cref="PolicyDefinition.TargetPrefix"/> is declared more than
    /// once within the batch.
    /// </exception>
    public static void ValidateBatchUniqueness(IReadOnlyList<PolicyDefinition> definitions)
    {
        // Category names are checked across the whole batch, so a name repeated inside a single
        // definition also throws, with that definition reported as both owner and duplicate.
        ValidateUnique(definitions,
            d => d.Categories.Select(c => c.Name),
            (name, owner, duplicate) =>
                $"Category short name '{name}' is declared by both '{owner}' and " +
                $"'{duplicate}'. Category short names must be globally unique across " +
                $"the batch because Intune's ADMX importer keys on the short name, not the " +
                $"namespace.");

        // Each definition contributes exactly one prefix, so this fails only when two definitions
        // share a prefix, compared without regard to case.
        ValidateUnique(definitions,
            d => new[] { d.TargetPrefix },
            (prefix, owner, duplicate) =>
                $"Target prefix '{prefix}' is declared by both '{owner}' and " +
                $"'{duplicate}'. Target prefixes must be globally unique across the batch " +
                $"because Intune's ADMX importer rejects a prefix reused by another file.");
    }

    /// <summary>
    /// Generic uniqueness walk shared by <see cref="ValidateBatchUniqueness"/>'s two surfaces — category
    /// short names and target prefixes — via <paramref name="collect"/> (which values each definition
    /// contributes) and <paramref name="message"/> (how the collision is reported).
    /// </summary>
    /// <remarks>
    /// Values are compared case-insensitively; the first value seen twice throws.
    /// </remarks>
    private static void ValidateUnique(
        IReadOnlyList<PolicyDefinition> definitions,
        Func<PolicyDefinition, IEnumerable<string>> collect,
        Func<string, string, string, string> message)
    {
        // Case-insensitive, so "Foo" and "foo" from different definitions collide; the value maps
        // to the target namespace that first declared it, which the message reports as owner.
        var seen = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (PolicyDefinition definition in definitions)
        {
            foreach (string value in collect(definition))
            {
                if (seen.TryGetValue(value, out string? owner))
                {
                    throw new InvalidOperationException(message(value, owner, definition.TargetNamespace));
                }

                // Reached only for a first sighting, because a repeat has already thrown above.
                seen[value] = definition.TargetNamespace;
            }
        }
    }

    /// <summary>
    /// Resolves a single <see cref="PolicyDefinition"/>'s ADMX basename.
    /// </summary>
    /// <param name="definition">Definition whose <c>OutputBaseName</c> to consult first.</param>
    /// <param name="fallbackBaseName">
    /// Caller-supplied value (typically CLI <c>--output</c>'s basename) used when
    /// <c>OutputBaseName</c> isn't set, but only if <paramref name="definitionCount"/> is exactly
    /// <c>1</c> — a caller driving multiple definitions must set <c>OutputBaseName</c> on each one,
    /// since a single shared fallback provides no way to distinguish them.
    /// </param>
    /// <param name="definitionCount">Total definitions in the batch the caller is generating.</param>
    /// <exception cref="InvalidOperationException">
    /// <c>definition.OutputBaseName</c> is unset and either <paramref name="definitionCount"/> isn't
    /// exactly <c>1</c> or <paramref name="fallbackBaseName"/> is unset.
    /// </exception>
    public static string ResolveOutputBaseName(PolicyDefinition definition, string fallbackBaseName, int definitionCount)
    {
        // A whitespace-only OutputBaseName counts as unset and falls through to the fallback
        // rules.
        if (!string.IsNullOrWhiteSpace(definition.OutputBaseName))
        {
            return definition.OutputBaseName;
        }

        // The fallback applies only to a single-definition batch: with a count of 2, one shared
        // fallback would give both definitions the same basename, so it throws instead.
        if (definitionCount == 1 && !string.IsNullOrWhiteSpace(fallbackBaseName))
        {
            return fallbackBaseName;
        }

        throw new InvalidOperationException(
            "Each definition must set OutputBaseName when generating multiple --definition-member " +
            "values (or pass --output-base-name for a single definition).");
    }

    /// <summary>
    /// Emits one combined plist covering every definition.
    /// </summary>
    /// <param name="definitions">Definitions to combine, each paired with the resource manager resolving its own tokens.</param>
    /// <param name="domain">The preference domain to emit under — the host's own identity.</param>
    /// <param name="appTitle">Human-readable application name.</param>
    /// <param name="culture">Culture whose localized resources to resolve at generation time.</param>
    public static XDocument GeneratePlist(
        IReadOnlyList<(PolicyDefinition Definition, ResourceManager? ResourceManager)> definitions,
        string domain,
        string appTitle,
        CultureInfo culture)
    {
        // Each definition keeps its own resource manager alongside its policies, so tokens resolve
        // against the resources of the definition that declared them; a null manager is passed
        // through unchanged.
        var models = definitions
            .Select(d => ((IReadOnlyList<ManagedPolicyModel>)PolicyCollector.Collect(d.Definition),
                          d.ResourceManager))
            .ToList();

        // All definitions go into one plist under the single domain, in the order given.
        return PlistEmitter.Emit(domain, appTitle, models, culture);
    }

}
