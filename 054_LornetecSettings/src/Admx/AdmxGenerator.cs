/*
 * Reflects over the setting container types of an AdmxDefinition and turns each public static
 * field that carries AdmxPolicyAttribute into a policy record. From those records it builds one
 * ADMX document and one ADML document for each requested culture. Generate runs the steps in a
 * fixed order: discovery builds and sorts the records, then validation throws
 * InvalidOperationException at the first inconsistent attribute, and only then are the documents
 * built. The builders can therefore rely on the checked rules, such as enum item keys matching
 * enum members. The ADMX refers to text through $(string.key) and $(presentation.id) tokens, and
 * the ADML builder writes the matching entries from the ResourceManager.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Xml.Linq;

namespace Lornetec.Settings.Admx;

/// <summary>
/// Generates ADMX (.admx) and ADML (.adml) XML documents by reflecting over
/// one or more setting container types that declare their settings with
/// <see cref="AdmxPolicyAttribute"/>.
/// </summary>
/// <remarks>
/// <para>
/// The generator emits a complete policy definition file (<c>.admx</c>) and a
/// per-culture resource file (<c>.adml</c>). Registry hive/view are implied
/// from the policy's <see cref="AdmxPolicyClass"/> and are not emitted as
/// <c>RegistryHive</c>/<c>RegistryView</c> attributes.
/// </para>
/// <para>
/// Each <see cref="AdmxRegistryType"/> in the definition corresponds to a
/// key under <c>Software\Policies\Lornetec</c>, named by its
/// <see cref="AdmxRegistryType.KeyNamespace"/>.
/// </para>
/// </remarks>
public static class AdmxGenerator
{
    /// <summary>
    /// Every element in both documents is created in this namespace; attributes are written
    /// unqualified.
    /// </summary>
    private static readonly XNamespace Ns     = "http://www.microsoft.com/GroupPolicy/PolicyDefinitions";
    /// <summary>
    /// Only declared as the xmlns:xsi prefix on the two root elements; no element or attribute in
    /// these builders uses it.
    /// </summary>
    private static readonly XNamespace Xsi    = "http://www.w3.org/2001/XMLSchema-instance";

    /// <summary>
    /// Derived from a field's declared type, this value selects both the ADMX value element and the
    /// ADML presentation control. Boolean is the only kind that gets no presentation.
    /// </summary>
    private enum AdmxPolicyControlType
    {
        Boolean,
        Text,
        Integer,
        EnumDropdown,
    }

    /// <summary>
    /// Generate ADMX and ADML documents from the given definition.
    /// </summary>
    /// <param name="definition">The ADMX definition metadata.</param>
    /// <param name="resourceManager">
    /// Resource manager containing all display name / explain text keys.
    /// </param>
    /// <param name="cultures">
    /// Cultures to generate ADML files for. Resources not present fall back
    /// to the invariant culture.
    /// </param>
    /// <returns>
    /// An <see cref="AdmxGeneratorResult"/> containing the ADMX document and
    /// a read-only dictionary of ADML documents keyed by culture.
    /// </returns>
    public static AdmxGeneratorResult Generate(
        AdmxDefinition definition,
        ResourceManager resourceManager,
        IEnumerable<CultureInfo> cultures)
    {
        // Discovery must come first, because validation checks the resolved policy names and the
        // enum member counts that discovery computes.
        var allPolicies = DiscoverPolicies(definition);

        ValidatePolicies(definition, allPolicies);

        var admx = GenerateAdmxDocument(definition, allPolicies);

        // The indexer assignment means a culture that compares equal to an earlier one replaces
        // its entry instead of throwing.
        var admlByCulture = new Dictionary<CultureInfo, XDocument>();
        // The cultures sequence is enumerated only after validation has passed. An empty sequence
        // yields an empty map. A missing resource in any culture throws and aborts the whole call.
        foreach (var culture in cultures)
            admlByCulture[culture] = GenerateAdmlDocument(definition, allPolicies, resourceManager, culture);

        // No other reference to admlByCulture escapes this method, so callers receive the map only
        // through this read-only wrapper.
        return new AdmxGeneratorResult(admx, new ReadOnlyDictionary<CultureInfo, XDocument>(admlByCulture));
    }

    /// <summary>
    /// A flattened view of one decorated field that combines its attribute with derived names.
    /// EnumMemberNames is set only for EnumDropdown. RegistryNamespace and TypeName exist to drive
    /// the sort order.
    /// </summary>
    private sealed record DiscoveredPolicy
    {
        public required string PolicyName          { get; init; }
        public required string PresentationId      { get; init; }
        public required string RegistryKey          { get; init; }
        public required string ValueName            { get; init; }
        public required AdmxPolicyAttribute Attribute { get; init; }
        public required AdmxPolicyControlType ControlType { get; init; }
        public string[]? EnumMemberNames { get; init; }
        public required string RegistryNamespace       { get; init; }
        public required string TypeName            { get; init; }
    }

    /// <summary>
    /// Reflect over all registry types in the definition to discover
    /// static fields decorated with <see cref="AdmxPolicyAttribute"/>.
    /// </summary>
    private static List<DiscoveredPolicy> DiscoverPolicies(AdmxDefinition a)
    {
        var policies = new List<DiscoveredPolicy>();

        // Each registry type contributes its own key and its own fields; policies from different
        // types end up in one list.
        foreach (var regType in a.RegistryTypes)
        {
            // Every policy from one registry type shares this key. For example, a KeyNamespace of
            // "Updates" gives Software\Policies\Lornetec\Updates.
            var registryKey = $@"Software\Policies\Lornetec\{regType.KeyNamespace}";

            // Without FlattenHierarchy, GetFields returns only static fields declared on the type
            // itself, not those inherited from base classes. Fields without the attribute are
            // skipped.
            foreach (var field in regType.Type.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                var attr = field.GetCustomAttribute<AdmxPolicyAttribute>();
                if (attr is null) continue;

                // Static fields are read with a null target. The setting object's Key becomes the
                // registry value name, which is separate from the policy name.
                var fieldValue = field.GetValue(null);
                var valueName = GetSettingKey(fieldValue);
                // The control kind comes from the declared field type, not from the runtime type
                // of the value that was just read.
                var controlType = DeduceControlType(field.FieldType);

                string[]? enumMemberNames = null;
                if (controlType == AdmxPolicyControlType.EnumDropdown)
                {
                    var enumType = GetEnumType(field.FieldType);
                    // Enum.GetNames orders names by underlying value, not by declaration order.
                    // EnumItemKeys must follow this same order index for index, because
                    // BuildPolicies pairs them by position.
                    enumMemberNames = Enum.GetNames(enumType);
                }

                // Example: a field named AutoUpdate with neither property set gets policy name and
                // presentation id "AutoUpdate". If PolicyName is set to "Upd", the presentation id
                // becomes "Upd", not the field name.
                var policyName    = attr.PolicyName ?? field.Name;
                var presentationId = attr.PresentationId ?? policyName;

                policies.Add(new DiscoveredPolicy
                {
                    PolicyName         = policyName,
                    PresentationId     = presentationId,
                    RegistryKey         = registryKey,
                    ValueName           = valueName,
                    Attribute           = attr,
                    ControlType         = controlType,
                    EnumMemberNames     = enumMemberNames,
                    RegistryNamespace         = regType.KeyNamespace,
                    TypeName            = regType.Type.Name,
                });
            }
        }

        // Sort by registry namespace then type name then display name key for deterministic output.
        policies.Sort((x, y) =>
        {
            // Ordinal comparisons make the output order independent of the current culture, so
            // repeated runs produce the same documents.
            var cmp = string.Compare(x.RegistryNamespace, y.RegistryNamespace, StringComparison.Ordinal);
            if (cmp != 0) return cmp;
            cmp = string.Compare(x.TypeName, y.TypeName, StringComparison.Ordinal);
            if (cmp != 0) return cmp;
            return string.Compare(x.Attribute.DisplayNameKey, y.Attribute.DisplayNameKey, StringComparison.Ordinal);
        });

        return policies;
    }

    /// <summary>
    /// Maps the runtime setting object to its Key. Any value that is not one of the four listed
    /// types ends in InvalidOperationException.
    /// </summary>
    private static string GetSettingKey(object? settingObj) => settingObj switch
    {
        BooleanSetting  b => b.Key,
        StringSetting   s => s.Key,
        IntegerSetting  i => i.Key,
        EnumSetting     e => e.Key,
        _ => throw new InvalidOperationException(
                $"Unsupported setting type: {settingObj!.GetType().Name}"),
    };

    /// <summary>
    /// The three scalar kinds match by exact type equality. A class derived from BooleanSetting,
    /// StringSetting or IntegerSetting therefore falls through and throws unless it is also
    /// assignable to EnumSetting.
    /// </summary>
    private static AdmxPolicyControlType DeduceControlType(Type fieldType)
    {
        if (fieldType == typeof(BooleanSetting))  return AdmxPolicyControlType.Boolean;
        if (fieldType == typeof(StringSetting))   return AdmxPolicyControlType.Text;
        if (fieldType == typeof(IntegerSetting))  return AdmxPolicyControlType.Integer;

        // EnumSetting<TEnum> where TEnum is the enum type
        if (fieldType.IsGenericType && fieldType.GetGenericTypeDefinition() == typeof(EnumSetting<>))
            return AdmxPolicyControlType.EnumDropdown;

        // This covers enum setting types that are not themselves EnumSetting<T>, for example a
        // subclass of a closed EnumSetting<T>. GetEnumType then finds the enum by walking base
        // types.
        if (typeof(EnumSetting).IsAssignableFrom(fieldType))
            return AdmxPolicyControlType.EnumDropdown;

        throw new InvalidOperationException(
            $"Unsupported setting type: {fieldType.Name}. " +
            "Expected BooleanSetting, StringSetting, IntegerSetting, or EnumSetting<T>.");
    }

    /// <summary>
    /// Extract the enum type from an EnumSetting type.
    /// For closed generic types (e.g. <c>EnumSetting&lt;State&gt;</c>), the generic argument is returned.
    /// For derived types, walks the base type chain to find
    /// the closed generic that specifies the enum type.
    /// </summary>
    private static Type GetEnumType(Type fieldType)
    {
        // The walk ends when BaseType becomes null. Example: for a type that derives from
        // EnumSetting<State>, the first step is not generic and the second finds
        // EnumSetting<State>, returning State. A chain without EnumSetting<> throws.
        for (var t = fieldType; t is not null; t = t.BaseType)
        {
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(EnumSetting<>))
                return t.GetGenericArguments()[0];
        }

        throw new InvalidOperationException(
            $"Could not determine enum type from {fieldType.Name}.");
    }

    private static void ValidatePolicies(AdmxDefinition a, List<DiscoveredPolicy> policies)
    {
        // Both sets use the default string comparer, which is ordinal and case-sensitive, so
        // "Win10" does not match a definition named "win10".
        var availablePolicyClasses = new HashSet<string>(a.SupportedOn.Select(s => s.Name));
        var availableCategories    = new HashSet<string>(a.Categories.Select(c => c.Name));

        foreach (var p in policies)
        {
            var attr = p.Attribute;

            // Checks run in a fixed order for each policy, and the first failure ends validation
            // for the whole run.
            if (string.IsNullOrEmpty(attr.DisplayNameKey))
                throw new InvalidOperationException($"Policy '{p.PolicyName}': DisplayNameKey is required.");

            if (string.IsNullOrEmpty(attr.ExplainTextKey))
                throw new InvalidOperationException($"Policy '{p.PolicyName}': ExplainTextKey is required.");

            if (string.IsNullOrEmpty(attr.SupportedOn))
                throw new InvalidOperationException($"Policy '{p.PolicyName}': SupportedOn is required.");

            if (!availablePolicyClasses.Contains(attr.SupportedOn))
                throw new InvalidOperationException(
                    $"Policy '{p.PolicyName}': SupportedOn '{attr.SupportedOn}' not found in definition. " +
                    $"Available: {string.Join(", ", availablePolicyClasses)}");

            // An empty Category is allowed here; it is resolved later to the definition's first
            // category.
            if (!string.IsNullOrEmpty(attr.Category) && !availableCategories.Contains(attr.Category))
                throw new InvalidOperationException(
                    $"Policy '{p.PolicyName}': Category '{attr.Category}' not found in definition. " +
                    $"Available: {string.Join(", ", availableCategories)}");

            // If category is empty and definition has multiple categories, throw
            if (string.IsNullOrEmpty(attr.Category) && a.Categories.Count > 1)
                throw new InvalidOperationException(
                    $"Policy '{p.PolicyName}': Category must be specified when the definition has multiple categories.");

            // Boolean policies have no presentation element, so they are the only kind that may
            // omit the label key.
            if (p.ControlType != AdmxPolicyControlType.Boolean && string.IsNullOrEmpty(attr.PresentationLabelKey))
                throw new InvalidOperationException(
                    $"Policy '{p.PolicyName}': PresentationLabelKey is required for non-boolean policies.");

            if (p.ControlType == AdmxPolicyControlType.EnumDropdown)
            {
                // Because discovery always yields at least one name for a non-empty enum, this
                // check and the count check below together reject an enum type with no members.
                if (attr.EnumItemKeys is null || attr.EnumItemKeys.Length == 0)
                    throw new InvalidOperationException(
                        $"Policy '{p.PolicyName}': EnumItemKeys is required for enum policies.");
                // Example: an enum with three members needs exactly three item keys, matched by
                // position to the names in value order.
                if (attr.EnumItemKeys.Length != p.EnumMemberNames!.Length)
                    throw new InvalidOperationException(
                        $"Policy '{p.PolicyName}': EnumItemKeys count ({attr.EnumItemKeys.Length}) " +
                        $"does not match enum member count ({p.EnumMemberNames.Length}).");
                // DefaultEnumItem is a zero-based index into the item list; with three keys, the
                // valid values are 0, 1 and 2.
                if (attr.DefaultEnumItem < 0 || attr.DefaultEnumItem >= attr.EnumItemKeys.Length)
                    throw new InvalidOperationException(
                        $"Policy '{p.PolicyName}': DefaultEnumItem ({attr.DefaultEnumItem}) " +
                        $"is out of range [0, {attr.EnumItemKeys.Length - 1}].");
            }
        }
    }

    /// <summary>
    /// Build the ADMX (XML policy definition) document.
    /// </summary>
    private static XDocument GenerateAdmxDocument(AdmxDefinition a, List<DiscoveredPolicy> policies)
    {
        // Children of policyDefinitions are added in this sequence, and XDocument keeps that order
        // when it is serialized.
        var doc = new XDocument(
            new XDeclaration("1.0", "utf-8", null),
            new XElement(Ns + "policyDefinitions",
                new XAttribute("revision", "1.0"),
                new XAttribute("schemaVersion", "1.0"),
                new XAttribute(XNamespace.Xmlns + "xsi", Xsi),
                BuildPolicyNamespaces(a),
                new XElement(Ns + "resources",
                    new XAttribute("minRequiredRevision", "1.0")),
                BuildSupportedOnDefinitions(a),
                BuildCategories(a),
                BuildPolicies(a, policies)));

        return doc;
    }

    /// <summary>
    /// Emits a single target element whose namespace and prefix come straight from the definition.
    /// </summary>
    private static XElement BuildPolicyNamespaces(AdmxDefinition a) =>
        new XElement(Ns + "policyNamespaces",
            new XElement(Ns + "target",
                new XAttribute("namespace", a.TargetNamespace),
                new XAttribute("prefix",    a.TargetPrefix)));

    private static XElement BuildSupportedOnDefinitions(AdmxDefinition a)
    {
        var definitions = new XElement(Ns + "definitions");
        foreach (var entry in a.SupportedOn)
        {
            // The displayName is a $(string.key) token. GenerateAdmlDocument writes a stringTable
            // entry for the same key, so it resolves in every culture.
            definitions.Add(new XElement(Ns + "definition",
                new XAttribute("name",        entry.Name),
                new XAttribute("displayName", $"$(string.{entry.DisplayNameKey})")));
        }
        return new XElement(Ns + "supportedOn", definitions);
    }

    private static XElement BuildCategories(AdmxDefinition a)
    {
        var categories = new XElement(Ns + "categories");
        foreach (var catDef in a.Categories)
        {
            categories.Add(new XElement(Ns + "category",
                new XAttribute("name",        catDef.Name),
                new XAttribute("displayName", $"$(string.{catDef.DisplayNameKey})")));
        }
        return categories;
    }

    private static XElement BuildPolicies(AdmxDefinition a, List<DiscoveredPolicy> policies)
    {
        var policiesEl = new XElement(Ns + "policies");

        foreach (var p in policies)
        {
            var attr = p.Attribute;

                // Validation allows an empty category only when the definition has at most one
                // category, so that single category is the fallback.
                var category = !string.IsNullOrEmpty(attr.Category)
                    ? attr.Category
                    : a.Categories[0].Name;

            // The default arm maps any value outside the three named members to "Both".
            var policyClass = attr.PolicyClass switch
            {
                AdmxPolicyClass.Both     => "Both",
                AdmxPolicyClass.User     => "User",
                AdmxPolicyClass.Machine  => "Machine",
                _                        => "Both",
            };

            // The key attribute is Software\Policies\Lornetec\ plus the namespace. Text shows
            // through resource tokens rather than literal strings.
            var policyEl = new XElement(Ns + "policy",
                new XAttribute("name",         p.PolicyName),
                new XAttribute("key",          p.RegistryKey),
                new XAttribute("displayName",  $"$(string.{attr.DisplayNameKey})"),
                new XAttribute("explainText",  $"$(string.{attr.ExplainTextKey})"),
                new XAttribute("class",        policyClass));

            // This presentation token matches the presentation id written to the ADML, which is
            // also done only for non-Boolean policies.
            if (p.ControlType != AdmxPolicyControlType.Boolean)
            {
                policyEl.Add(new XAttribute("presentation", $"$(presentation.{p.PresentationId})"));
            }

            policyEl.Add(new XElement(Ns + "parentCategory",
                new XAttribute("ref", category)));

            policyEl.Add(new XElement(Ns + "supportedOn",
                new XAttribute("ref", attr.SupportedOn)));

            switch (p.ControlType)
            {
                case AdmxPolicyControlType.Boolean:
                    // A Boolean policy puts valueName on the policy element itself and stores
                    // decimal 1 when enabled and 0 when disabled.
                    policyEl.Add(new XAttribute("valueName", p.ValueName));
                    policyEl.Add(new XElement(Ns + "enabledValue",
                        new XElement(Ns + "decimal",
                            new XAttribute("value", "1"))));
                    policyEl.Add(new XElement(Ns + "disabledValue",
                        new XElement(Ns + "decimal",
                            new XAttribute("value", "0"))));
                    break;

                case AdmxPolicyControlType.Text:
                    // The element id equals PresentationId, the same value the ADML textBox uses
                    // as its refId.
                    var textEl = new XElement(Ns + "text",
                        new XAttribute("id",        p.PresentationId),
                        new XAttribute("valueName", p.ValueName));
                    // maxLength is emitted only for large text; otherwise the attribute is left
                    // off entirely.
                    if (attr.IsLargeText)
                        textEl.Add(new XAttribute("maxLength", "1000000"));
                    policyEl.Add(new XElement(Ns + "elements", textEl));
                    break;

                case AdmxPolicyControlType.Integer:
                    policyEl.Add(new XElement(Ns + "elements",
                        new XElement(Ns + "decimal",
                            new XAttribute("id",        p.PresentationId),
                            new XAttribute("valueName", p.ValueName))));
                    break;

                case AdmxPolicyControlType.EnumDropdown:
                    // The enum is marked required and keeps its value under the setting's Key.
                    var enumEl = new XElement(Ns + "enum",
                        new XAttribute("id",        p.PresentationId),
                        new XAttribute("valueName", p.ValueName),
                        new XAttribute("required",  "true"));

                    // Each item writes the enum member name as a string value, so the registry
                    // holds names, not numbers. Validation makes both arrays the same length, so
                    // indexing EnumItemKeys by i stays in range.
                    for (var i = 0; i < p.EnumMemberNames!.Length; i++)
                    {
                        enumEl.Add(new XElement(Ns + "item",
                            new XAttribute("displayName", $"$(string.{attr.EnumItemKeys![i]})"),
                            new XElement(Ns + "value",
                                new XElement(Ns + "string", p.EnumMemberNames[i]))));
                    }

                    policyEl.Add(new XElement(Ns + "elements", enumEl));
                    break;

                default:
                    // This default case should never be reached, our switch should cover all enums and be exhaustive
                    throw new Utilities.NetStandard.ExceptionHandling.InvalidCaseException(p.ControlType);
            }

            policiesEl.Add(policyEl);
        }

        return policiesEl;
    }

    private static XDocument GenerateAdmlDocument(
        AdmxDefinition a,
        List<DiscoveredPolicy> policies,
        ResourceManager rm,
        CultureInfo culture)
    {
        // Both tables are filled in a single pass over categories, supportedOn entries and then
        // policies.
        var stringTable       = new XElement(Ns + "stringTable");
        var presentationTable = new XElement(Ns + "presentationTable");
        // Each id is written once, since several policies may share a resource key.
        var addedStringIds    = new HashSet<string>(StringComparer.Ordinal);
        // Ids are compared ordinally. The first occurrence fixes an entry's position, so string
        // order follows categories, then supportedOn entries, then policies in sorted order.
        void AddString(string key)
        {
            if (addedStringIds.Add(key))
                stringTable.Add(BuildAdmlStringElement(key, rm, culture));
        }

        foreach (var catDef in a.Categories)
        {
            AddString(catDef.DisplayNameKey);
        }

        foreach (var entry in a.SupportedOn)
        {
            AddString(entry.DisplayNameKey);
        }

        foreach (var p in policies)
        {
            var attr = p.Attribute;

            AddString(attr.DisplayNameKey);
            AddString(attr.ExplainTextKey);

            // For enum policies validation already requires non-null keys; the null test keeps
            // this loop independent of that.
            if (p.ControlType == AdmxPolicyControlType.EnumDropdown && attr.EnumItemKeys is not null)
            {
                foreach (var itemKey in attr.EnumItemKeys)
                    AddString(itemKey);
            }

            // Only non-Boolean policies get a presentation, matching the presentation attribute
            // written in BuildPolicies.
            if (p.ControlType != AdmxPolicyControlType.Boolean)
            {
                // The label text is resolved now and embedded directly, so the label key never
                // becomes a stringTable entry.
                var labelText = GetResourceString(attr.PresentationLabelKey, rm, culture);
                presentationTable.Add(BuildAdmlPresentationElement(p, labelText));
            }
        }

        // displayName and description are emitted as empty elements. Both tables sit inside
        // resources.
        var doc = new XDocument(
            new XDeclaration("1.0", "utf-8", null),
            new XElement(Ns + "policyDefinitionResources",
                new XAttribute("revision", "1.0"),
                new XAttribute("schemaVersion", "1.0"),
                new XAttribute(XNamespace.Xmlns + "xsi", Xsi),
                new XElement(Ns + "displayName"),
                new XElement(Ns + "description"),
                new XElement(Ns + "resources",
                    stringTable,
                    presentationTable)));

        return doc;
    }

    private static XElement BuildAdmlStringElement(string id, ResourceManager rm, CultureInfo culture)
    {
        // Resolves the text now, so a missing key fails generation instead of producing an empty
        // string entry.
        var text = GetResourceString(id, rm, culture);
        return new XElement(Ns + "string",
            new XAttribute("id", id),
            text);
    }

    private static string GetResourceString(string key, ResourceManager rm, CultureInfo culture)
    {
        // ResourceManager.GetString falls back along the parent culture chain to the neutral
        // resources. It returns null only when no culture in that chain defines the key, and that
        // case throws here.
        var value = rm.GetString(key, culture);
        if (value is null)
            throw new InvalidOperationException($"Resource key '{key}' not found for culture '{culture.Name}'.");
        return value;
    }

    private static XElement BuildAdmlPresentationElement(
        DiscoveredPolicy p,
        string labelText)
    {
        // The id matches the $(presentation.id) token in the ADMX. Each child control's refId
        // matches the id of the value element inside the policy's elements.
        var presentation = new XElement(Ns + "presentation",
            new XAttribute("id", p.PresentationId));

        // No Boolean case exists because this method is called only for non-Boolean policies. An
        // unexpected kind would leave the presentation without a control.
        switch (p.ControlType)
        {
            case AdmxPolicyControlType.Text:
                // A text box carries its label as a child label element.
                presentation.Add(new XElement(Ns + "textBox",
                    new XAttribute("refId", p.PresentationId),
                    new XElement(Ns + "label", labelText)));
                break;

            case AdmxPolicyControlType.Integer:
                // Unlike the text box, a decimal text box takes the label as its direct content.
                presentation.Add(new XElement(Ns + "decimalTextBox",
                    new XAttribute("refId", p.PresentationId),
                    labelText));
                break;

            case AdmxPolicyControlType.EnumDropdown:
                // noSort keeps the items in the ADMX order, which is enum value order, so
                // DefaultEnumItem indexes the intended item. The invariant culture formats an
                // index of 2 as "2" under every culture.
                presentation.Add(new XElement(Ns + "dropdownList",
                    new XAttribute("refId", p.PresentationId),
                    new XAttribute("noSort", "true"),
                    new XAttribute("defaultItem", p.Attribute.DefaultEnumItem.ToString(CultureInfo.InvariantCulture)),
                    labelText));
                break;
        }

        return presentation;
    }
}

/// <summary>
/// Result of ADMX/ADML generation, containing the ADMX document and
/// culture-specific ADML documents.
/// </summary>
public sealed class AdmxGeneratorResult
{
    /// <summary>
    /// Gets the generated ADMX document.
    /// </summary>
    public System.Xml.Linq.XDocument Admx { get; }

    /// <summary>
    /// Gets the ADML documents keyed by culture.
    /// </summary>
    public IReadOnlyDictionary<CultureInfo, System.Xml.Linq.XDocument> AdmlByCulture { get; }

    /// <summary>
    /// Creates a new <see cref="AdmxGeneratorResult"/>.
    /// </summary>
    /// <param name="admx">The ADMX document.</param>
    /// <param name="admlByCulture">ADML documents keyed by culture.</param>
    public AdmxGeneratorResult(System.Xml.Linq.XDocument admx, IReadOnlyDictionary<CultureInfo, System.Xml.Linq.XDocument> admlByCulture)
    {
        // Both references are stored as passed in; the constructor performs no validation.
        Admx         = admx;
        AdmlByCulture = admlByCulture;
    }
}
