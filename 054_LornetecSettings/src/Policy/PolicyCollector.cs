/*
 * Turns the definition's reflected settings and its explicit policies into one validated list of
 * policy models. Collect first reflects over the public static fields of each registry type,
 * keeping those marked with ManagedPolicyAttribute that pass the group filter, and builds one
 * single-element model per field, checking attribute combinations as it goes. The reflected models
 * are sorted, the explicit ones are appended in their own order, and the whole list is then
 * checked against the definition's supported-on entries and categories. Every rejected input
 * surfaces as an InvalidOperationException naming the policy.
 */
using System.Reflection;
using Lornetec.Settings.Policy.Model;

namespace Lornetec.Settings.Policy;

internal static class PolicyCollector
{
    /// <summary>
    /// Length cap written for IsLargeText policies in place of a per-policy MaxLength.
    /// </summary>
    private const int LargeTextMaxLength = 1000000;

    /// <summary>
    /// Reflected policies come first, in sorted order, followed by ExplicitPolicies in list order;
    /// validation runs over both, so explicit policies must also name a known category and
    /// supported-on entry. The first invalid policy throws, so no partial list is ever returned.
    /// </summary>
    public static IReadOnlyList<ManagedPolicyModel> Collect(PolicyDefinition definition)
    {
        var properties = CollectFromTypes(definition);

        var allProperties = new List<ManagedPolicyModel>(properties);

        allProperties.AddRange(definition.ExplicitPolicies);

        ValidateSupportedOnAndCategory(definition, allProperties);

        return allProperties;
    }

    /// <summary>
    /// Field-level checks (enum default, length options, text choices, category resolution) throw
    /// here, before the cross-reference checks in ValidateSupportedOnAndCategory run over the
    /// finished list.
    /// </summary>
    private static List<ManagedPolicyModel> CollectFromTypes(
        PolicyDefinition definition)
    {
        // Each model travels with its sort keys; the first two slots hold the registry type's key
        // namespace and the declaring type's name, the third the display-name key, compared in
        // that order.
        var result = new List<(string TypeName, string FieldName, string DisplayNameKey, ManagedPolicyModel Property)>();

        foreach (var regType in definition.RegistryTypes)
        {
            // All fields of one registry type share this key, so two registry types with the same
            // KeyNamespace write under the same policy key.
            var keyPath = $@"Software\Policies\Lornetec\{regType.KeyNamespace}";

            // Only public static fields are read; instance and non-public fields are never
            // considered.
            var fields = regType.Type.GetFields(BindingFlags.Public | BindingFlags.Static);

            foreach (var field in fields)
            {
                var attr = field.GetCustomAttribute<ManagedPolicyAttribute>();

                if (attr is null)
                {
                    continue;
                }

                // apply group filtering — skip fields with non-matching groups:
                if (definition.GroupFilter is not null &&
                    (attr.Groups is null ||
                     !attr.Groups.Contains(definition.GroupFilter)))
                {
                    continue;
                }

                // Static field, so no instance is passed; the value is the setting object whose
                // key, tier scope and default feed the element.
                var setting = field.GetValue(null)!;

                var valueType = GetValueType(field.FieldType);

                string[]? enumMemberNames = null;

                // Index of the preselected item; stays 0 for non-enum policies unless TextChoices
                // replaces it below.
                var definedDefaultIndex = 0;

                if (valueType == ManagedValueType.Enum)
                {
                    // Names come from the T of EnumSetting<T>, ordered by underlying value; the
                    // default's position here becomes DefaultEnumItem, so EnumItemKeys must list
                    // display keys in this same order.
                    enumMemberNames = Enum.GetNames(GetEnumUnderlyingType(field.FieldType));

                    var definedDefaultName = ((EnumSetting)setting).DefaultValueName;

                    definedDefaultIndex = Array.IndexOf(enumMemberNames, definedDefaultName);

                    // A default name that is not a single declared member name gives -1 and is
                    // rejected rather than silently falling back to the first item.
                    if (definedDefaultIndex < 0)
                    {
                        throw new InvalidOperationException(
                            $"Enum setting '{field.Name}': default '{definedDefaultName}' is not a named " +
                            $"member of [{string.Join(", ", enumMemberNames)}].");
                    }
                }

                var policyName = attr.PolicyName ?? field.Name;

                // PolicyName, when set, also becomes the fallback presentation ID; e.g. PolicyName
                // "Proxy" with no PresentationId gives "Proxy" for both.
                var presentationId = attr.PresentationId ?? policyName;

                // Resolved before the length checks, so a missing category on a multi-category
                // definition is reported first.
                var category = ResolveCategory(definition, attr, policyName);

                if (attr.MaxLength < 0)
                {
                    throw new InvalidOperationException(
                        $"Policy '{policyName}': MaxLength ({attr.MaxLength}) cannot be negative.");
                }

                // MaxLength 0 means no cap, so only a positive value conflicts with IsLargeText.
                if (attr.IsLargeText && attr.MaxLength > 0)
                {
                    throw new InvalidOperationException(
                        $"Policy '{policyName}': IsLargeText and MaxLength are mutually exclusive; set only one.");
                }

                // Bool, number and enum settings cannot carry a length limit.
                if ((attr.MaxLength > 0 || attr.IsLargeText) && valueType != ManagedValueType.Text)
                {
                    throw new InvalidOperationException(
                        $"Policy '{policyName}': MaxLength/IsLargeText apply only to text policies.");
                }

                // String policy with declared TextChoices: promote to a
                // text-shaped enum. The setting's code default is used when it
                // is one of the choices, otherwise DefaultChoice, otherwise the
                // first choice.
                var isEnumType = false;

                if (attr.TextChoices is { } choices)
                {
                    // Choices render as a dropdown, so they cannot be combined with a length cap
                    // or large-text mode, nor used on non-string settings.
                    if (valueType != ManagedValueType.Text || attr.MaxLength > 0 || attr.IsLargeText)
                    {
                        throw new InvalidOperationException(
                            $"Policy '{policyName}': TextChoices apply only to plain text policies.");
                    }

                    valueType = ManagedValueType.Enum;

                    enumMemberNames = choices;

                    // Exact, case-sensitive match against the string code default; no match gives
                    // -1.
                    var currentIndex = Array.IndexOf(choices, GetDefaultValue(setting) as string);

                    if (currentIndex < 0 && attr.DefaultChoice is { } chosen)
                    {
                        currentIndex = Array.IndexOf(choices, chosen);

                        if (currentIndex < 0)
                        {
                            throw new InvalidOperationException(
                                $"Policy '{policyName}': DefaultChoice '{chosen}' is not one of its TextChoices.");
                        }
                    }

                    // Example: choices ["Low","High"], code default "Medium", no DefaultChoice:
                    // the index stays -1 and is clamped to 0, so "Low" is preselected; with
                    // DefaultChoice "High" it becomes 1.
                    definedDefaultIndex = Math.Max(0, currentIndex);

                    // Allow an explicit-unset state in the dropdown.
                    isEnumType = true;
                }

                // IsLargeText gives 1000000, a positive MaxLength such as 256 gives 256, and 0
                // gives null, meaning no cap.
                var maxLength = attr.IsLargeText
                    ? LargeTextMaxLength
                    : (attr.MaxLength > 0 ? (int?)attr.MaxLength : null);

                // Each field yields exactly one element; enum-shaped elements, both real enums and
                // promoted text choices, carry no DefaultValue because their default is expressed
                // by DefaultEnumItem.
                var element = new ManagedElementModel
                {
                    ElementId = presentationId,
                    ValueName = attr.ValueNameOverride ?? GetKey(setting),
                    Type = valueType,
                    TierScope = GetTierScope(setting),
                    PresentationLabelKey = attr.PresentationLabelKey,
                    MaxLength = maxLength,
                    EnumRequired = attr.EnumRequired,
                    EnumNoSort = attr.EnumNoSort,
                    EnumItemKeys = attr.EnumItemKeys,
                    EnumMemberNames = enumMemberNames,
                    DefaultEnumItem = definedDefaultIndex,
                    EnumAllowsUnset = isEnumType,
                    DefaultValue = valueType == ManagedValueType.Enum ? null : GetDefaultValue(setting)
                };

                // The registry key comes from the owning type, while the value name sits on the
                // element; the presentation ID is shared by model and element.
                var property = new ManagedPolicyModel
                {
                    Name = policyName,
                    RegistryKey = keyPath,
                    Class = attr.PolicyClass,
                    SupportedOnRef = attr.SupportedOn,
                    CategoryRef = category,
                    DisplayNameKey = attr.DisplayNameKey,
                    ExplainTextKey = attr.ExplainTextKey,
                    PresentationId = presentationId,
                    Elements = [element]
                };

                result.Add((regType.KeyNamespace, regType.Type.Name, attr.DisplayNameKey, property));
            }
        }

        // Ordinal comparison keeps output order independent of culture and of the order reflection
        // returns fields: key namespace first, then declaring type name, then display-name key.
        result.Sort((a, b) =>
        {
            var cmp = string.Compare(a.TypeName, b.TypeName, StringComparison.Ordinal);

            if (cmp is not 0)
            {
                return cmp;
            }

            cmp = string.Compare(a.FieldName, b.FieldName, StringComparison.Ordinal);

            if (cmp is not 0)
            {
                return cmp;
            }

            return string.Compare(a.DisplayNameKey, b.DisplayNameKey, StringComparison.Ordinal);
        });

        // Drops the sort keys, leaving only the models in sorted order.
        return result.Select(x => x.Property).ToList();
    }

    /// <summary>
    /// An explicit Category wins; otherwise a definition with exactly one category supplies it
    /// implicitly.
    /// </summary>
    private static string ResolveCategory(
        PolicyDefinition definition,
        ManagedPolicyAttribute attr,
        string settingName)
    {
        if (!string.IsNullOrEmpty(attr.Category))
        {
            return attr.Category;
        }

        if (definition.Categories.Count > 1)
        {
            throw new InvalidOperationException($"Policy '{settingName}': Category must be specified when the definition has multiple categories.");
        }

        // Reached with one category, or with none, in which case indexing [0] throws
        // ArgumentOutOfRangeException instead of the message above.
        return definition.Categories[0].Name;
    }

    /// <summary>
    /// Resolves a setting's registry value-name key from its runtime subtype.
    /// </summary>
    private static string GetKey(object setting) => setting switch
    {
        BooleanSetting b => b.Key,
        StringSetting s => s.Key,
        IntegerSetting i => i.Key,
        EnumSetting e => e.Key,
        _ => throw new InvalidOperationException(
            $"Unsupported setting type: {setting.GetType().Name}")
    };

    /// <summary>
    /// Resolves a setting's <see cref="TierScope"/> from its runtime subtype.
    /// </summary>
    private static TierScope GetTierScope(object setting) => setting switch
    {
        BooleanSetting b => b.TierScope,
        StringSetting s => s.TierScope,
        IntegerSetting i => i.TierScope,
        EnumSetting e => e.TierScope,
        _ => throw new InvalidOperationException(
            $"Unsupported setting type: {setting.GetType().Name}")
    };

    /// <summary>
    /// Resolves a setting's built-in code-default value for ADMX
    /// presentation. Enum settings return <c>null</c> — their defaults are
    /// expressed via the enum element's default item instead.
    /// </summary>
    private static object? GetDefaultValue(object setting) => setting switch
    {
        EnumSetting => null,
        BooleanSetting b => b.DefaultValue,
        IntegerSetting i => i.DefaultValue,
        StringSetting s => s.DefaultValue,
        _ => null
    };

    /// <summary>
    /// Enum checks run first, matching a field typed exactly as a closed EnumSetting&lt;T&gt; or
    /// any type assignable to EnumSetting; the other setting base types map to Bool, Number and
    /// Text, and anything else throws.
    /// </summary>
    private static ManagedValueType GetValueType(Type type)
    {
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(EnumSetting<>))
            return ManagedValueType.Enum;

        if (typeof(EnumSetting).IsAssignableFrom(type))
            return ManagedValueType.Enum;

        if (typeof(BooleanSetting).IsAssignableFrom(type)) return ManagedValueType.Bool;
        if (typeof(IntegerSetting).IsAssignableFrom(type)) return ManagedValueType.Number;
        if (typeof(StringSetting).IsAssignableFrom(type)) return ManagedValueType.Text;

        throw new InvalidOperationException(
            $"Unsupported setting type: {type.Name}. Expected BooleanSetting, StringSetting, IntegerSetting, or EnumSetting<T>.");
    }

    /// <summary>
    /// Walks up the base-type chain so a field typed as a subclass of EnumSetting&lt;T&gt; still
    /// yields T; if no generic EnumSetting&lt;T&gt; appears anywhere in the chain, it throws.
    /// </summary>
    private static Type GetEnumUnderlyingType(Type type)
    {
        for (var t = type; t is not null; t = t.BaseType)
        {
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(EnumSetting<>))
            {
                return t.GetGenericArguments()[0];
            }
        }

        throw new InvalidOperationException(
            $"Could not determine enum type from {type.Name}.");
    }

    /// <summary>
    /// Names are gathered into sets once, then every model, reflected or explicit, is checked in
    /// turn; the first failure throws and lists the available names where relevant.
    /// </summary>
    private static void ValidateSupportedOnAndCategory(
        PolicyDefinition definition,
        IReadOnlyList<ManagedPolicyModel> properties)
    {
        var supportedOnNames = definition.SupportedOn
            .Select(s => s.Name)
            .ToHashSet();

        var categoryNames = definition.Categories
            .Select(c => c.Name)
            .ToHashSet();

        foreach (var prop in properties)
        {
            // [ManagedPolicy] always produces an HKLM/HKCU-backed GPO
            // entry (there is no "exe-only" mode), so a TierScope of
            // UserOnly would generate a policy template that the
            // runtime never consults. Reject the combination at
            // code-gen time so the mistake surfaces at build, not in
            // gpedit.msc.
            foreach (var element in prop.Elements)
            {
                if (element.TierScope == TierScope.UserOnly)
                {
                    throw new InvalidOperationException($"Policy '{prop.Name}': [ManagedPolicy] cannot be combined with TierScope.UserOnly (the generated policy template would never be consulted at runtime).");
                }
            }

            // Checked here because explicit models are built without the attribute, and an empty
            // string would pass the attribute's required properties anyway.
            if (string.IsNullOrEmpty(prop.DisplayNameKey))
            {
                throw new InvalidOperationException($"Policy '{prop.Name}': DisplayNameKey is required.");
            }

            if (string.IsNullOrEmpty(prop.ExplainTextKey))
            {
                throw new InvalidOperationException($"Policy '{prop.Name}': ExplainTextKey is required.");
            }

            if (string.IsNullOrEmpty(prop.SupportedOnRef))
            {
                throw new InvalidOperationException($"Policy '{prop.Name}': SupportedOn is required.");
            }

            if (!supportedOnNames.Contains(prop.SupportedOnRef))
            {
                throw new InvalidOperationException($"Policy '{prop.Name}': SupportedOn '{prop.SupportedOnRef}' not found in definition. Available: {string.Join(", ", supportedOnNames)}");
            }

            // For reflected policies in a single-category definition this always passes; it
            // matters for explicit Category values and explicit policies.
            if (!categoryNames.Contains(prop.CategoryRef))
            {
                throw new InvalidOperationException($"Policy '{prop.Name}': Category '{prop.CategoryRef}' not found in definition. Available: {string.Join(", ", categoryNames)}");
            }

            foreach (var element in prop.Elements)
            {
                // Boolean elements may render without a label; text, number and enum elements need
                // one.
                if (element.Type != ManagedValueType.Bool && string.IsNullOrEmpty(element.PresentationLabelKey))
                {
                    throw new InvalidOperationException($"Policy '{prop.Name}': PresentationLabelKey is required for non-boolean elements.");
                }

                if (element.Type == ManagedValueType.Enum)
                {
                    // Also applies to promoted TextChoices, so those need one key per choice.
                    if (element.EnumItemKeys is null || element.EnumItemKeys.Length is 0)
                    {
                        throw new InvalidOperationException($"Policy '{prop.Name}': EnumItemKeys is required for enum policies.");
                    }

                    // Example: an enum with three members, or three text choices, needs exactly
                    // three EnumItemKeys.
                    if (element.EnumMemberNames is null || element.EnumItemKeys.Length != element.EnumMemberNames.Length)
                    {
                        throw new InvalidOperationException($"Policy '{prop.Name}': EnumItemKeys count ({element.EnumItemKeys.Length}) does not match enum member count ({element.EnumMemberNames?.Length ?? 0}).");
                    }

                    // Reflected enums already hold an in-range index, but explicit models set
                    // DefaultEnumItem themselves.
                    if (element.DefaultEnumItem < 0 || element.DefaultEnumItem >= element.EnumItemKeys.Length)
                    {
                        throw new InvalidOperationException($"Policy '{prop.Name}': DefaultEnumItem ({element.DefaultEnumItem}) is out of range [0, {element.EnumItemKeys.Length - 1}].");
                    }
                }
            }
        }
    }
}
