/*
 * Builds the Group Policy catalogs that ADMX/ADML files are written from. Root holds only the top
 * Lornetec category. Installer, Desktop and DesktopLegal each import Root's namespace under the
 * "lornetec" prefix and place their own category beneath it. Each catalog maps registry-type
 * classes to namespace names and adds explicit policies from the private factory helpers, which
 * route keys through Key into Software\Policies\Lornetec\{namespace}. Every supported-on id a
 * policy references is declared in that catalog's own SupportedOn list. DesktopLegal's policies
 * come from BuildLegalPolicies during static initialisation, and that method reads the enum arrays
 * declared above the field.
 */
using System.Collections.Generic;
using Lornetec.CompareTool.AdminTemplates;
using Lornetec.CompareTool.Configuration;
using Lornetec.Dms.Imanage.Config;
using Lornetec.HttpListener.CompareTool.Config;
using Lornetec.Settings;
using Lornetec.Settings.Policy;
using Lornetec.Settings.Policy.Model;

namespace Lornetec.CompareTool.Admx;

/// <summary>
///     Hand-curated ADMX policy catalogs for every Lornetec policy tier.
/// </summary>
internal static class CompareToolAdmxDefinitions
{
    // policy category for installer-tier entries
    internal const string InstallerCategory = "Installer";

    //
    // Root: category tree only.
    // Writes Lornetec.admx / Lornetec.adml.
    //
    public static readonly PolicyDefinition Root = new PolicyDefinition
    {
        TargetNamespace = "Lornetec.Policies",
        TargetPrefix = "lornetec",
        OutputBaseName = "Lornetec",
        ResourceManager = AdminTemplateResources.Root,
        Categories =
        {
            new PolicyCategory("Lornetec", "Lornetec"),
        },
    };

    //
    // Installer: policy-valued installer switches (TierScope = Machine).
    //
    public static readonly PolicyDefinition Installer = new PolicyDefinition
    {
        TargetNamespace = "Lornetec.Policies.Installer",
        TargetPrefix = "installer",
        OutputBaseName = "LornetecInstaller",
        ResourceManager = AdminTemplateResources.Installer,

        GroupFilter = InstallerCategory,

        UsingNamespaces = { new PolicyUsingRef("lornetec", "Lornetec.Policies") },
        Categories =
        {
            new PolicyCategory(InstallerCategory, InstallerCategory)
            {
                // The "lornetec" prefix resolves through UsingNamespaces to the Root catalog, so
                // Lornetec.admx must be deployed alongside this file.
                ParentCategoryRef = "lornetec:Lornetec",
            },
        },
        SupportedOn =
        {
            new PolicySupportedOn("SupportedOn_Desktop_2_12_200", "SupportedOn_Desktop_2_12_200"),
            new PolicySupportedOn("SupportedOn_Desktop_26_06_100", "SupportedOn_Desktop_26_06_100"),
        },
        RegistryTypes =
        {
            new PolicyRegistryType(InstallerCategory, typeof(InstallerConfigurationRegistry)),
        },
        ExplicitPolicies =
        {
            new ManagedPolicyModel
            {
                // This policy is written directly under Software\Policies\Lornetec rather than
                // through Key(), so it has no namespace subkey. It is machine-class and references
                // SupportedOn_Desktop_26_06_100, which is declared in this catalog's SupportedOn
                // list.
                Name = "Installer_DisableWin11ContextMenu",
                RegistryKey = @"Software\Policies\Lornetec",
                Class = PolicyClass.Machine,
                SupportedOnRef = "SupportedOn_Desktop_26_06_100",
                CategoryRef = InstallerCategory,
                DisplayNameKey = "Installer_DisableWin11ContextMenu",
                ExplainTextKey = "Installer_DisableWin11ContextMenu_Explain",
                PresentationId = "Installer_DisableWin11ContextMenu",
                Elements = new[]
                {
                    new ManagedElementModel
                    {
                        // The element id repeats the policy name and PresentationId, so the
                        // policy, its presentation and its single boolean element share one
                        // identifier. The value is named DisableWin11ContextMenu and sits directly
                        // in Software\Policies\Lornetec, next to the namespace subkeys the other
                        // catalogs use. The element is TierScope.AdminManaged while the policy
                        // itself is machine-class, and renaming the element id means renaming the
                        // presentation id with it.
                        ElementId = "Installer_DisableWin11ContextMenu",
                        ValueName = "DisableWin11ContextMenu",
                        Type = ManagedValueType.Bool,
                        TierScope = TierScope.AdminManaged,
                    },
                },
            },
        },
    };

    /// <summary>
    /// "Desktop" is this catalog's GroupFilter, the id of its category, and the CategoryRef of
    /// every explicit policy in the Desktop catalog, so renaming it moves all of them together. The
    /// DesktopLegal catalog also passes it as the second argument of its category.
    /// </summary>
    internal const string DesktopCategory = "Desktop";

    //
    // Desktop: main policy surface.
    //
    public static readonly PolicyDefinition Desktop = new PolicyDefinition
    {
        TargetNamespace = "Lornetec.Policies.Desktop",
        TargetPrefix = "desktop",
        OutputBaseName = "ElraVan",
        ResourceManager = AdminTemplateResources.Desktop,

        GroupFilter = DesktopCategory,

        UsingNamespaces = { new PolicyUsingRef("lornetec", "Lornetec.Policies") },
        Categories =
        {
            new PolicyCategory(DesktopCategory, DesktopCategory)
            {
                // This parents the category under the root category defined in the Root catalog,
                // through the lornetec using-prefix.
                ParentCategoryRef = "lornetec:Lornetec",
            },
        },
        SupportedOn =
        {
            new PolicySupportedOn("SupportedOn_Desktop_2_1", "SupportedOn_Desktop_2_1"),
            new PolicySupportedOn("SupportedOn_Desktop_2_3", "SupportedOn_Desktop_2_3"),
            new PolicySupportedOn("SupportedOn_Desktop_2_8", "SupportedOn_Desktop_2_8"),
            new PolicySupportedOn("SupportedOn_Desktop_2_10", "SupportedOn_Desktop_2_10"),
            new PolicySupportedOn("SupportedOn_Desktop_2_11_100", "SupportedOn_Desktop_2_11_100"),
            new PolicySupportedOn("SupportedOn_Desktop_2_12_200", "SupportedOn_Desktop_2_12_200"),
            new PolicySupportedOn("SupportedOn_Desktop_2_13", "SupportedOn_Desktop_2_13"),
            new PolicySupportedOn("SupportedOn_Desktop_2_15", "SupportedOn_Desktop_2_15"),
            new PolicySupportedOn("SupportedOn_Desktop_2_15_100", "SupportedOn_Desktop_2_15_100"),
            new PolicySupportedOn("SupportedOn_Desktop_2_15_200", "SupportedOn_Desktop_2_15_200"),
            new PolicySupportedOn("SupportedOn_Desktop_2_15_300", "SupportedOn_Desktop_2_15_300"),
            new PolicySupportedOn("SupportedOn_Desktop_24_10", "SupportedOn_Desktop_24_10"),
            new PolicySupportedOn("SupportedOn_Desktop_24_11", "SupportedOn_Desktop_24_11"),
            new PolicySupportedOn("SupportedOn_Desktop_24_11_100", "SupportedOn_Desktop_24_11_100"),
            new PolicySupportedOn("SupportedOn_Desktop_25_2_0", "SupportedOn_Desktop_25_2_0"),
            new PolicySupportedOn("SupportedOn_Desktop_25_3_0", "SupportedOn_Desktop_25_3_0"),
            new PolicySupportedOn("SupportedOn_Desktop_25_4_0", "SupportedOn_Desktop_25_4_0"),
            new PolicySupportedOn("SupportedOn_Desktop_25_9_0", "SupportedOn_Desktop_25_9_0"),
            new PolicySupportedOn("SupportedOn_Desktop_25_10_0", "SupportedOn_Desktop_25_10_0"),
            new PolicySupportedOn("SupportedOn_Desktop_26_1_0", "SupportedOn_Desktop_26_1_0"),
            new PolicySupportedOn("SupportedOn_Desktop_26_6_0", "SupportedOn_Desktop_26_6_0"),
            new PolicySupportedOn("SupportedOn_Desktop_25_8", "SupportedOn_Desktop_25_8"),
            new PolicySupportedOn("SupportedOn_Desktop_25_9", "SupportedOn_Desktop_25_9"),
        },

        RegistryTypes =
        {
            new PolicyRegistryType("Compare", typeof(Configuration.Settings)),
            new PolicyRegistryType("Compare", typeof(SensitiveConfigurationRegistry)),
            new PolicyRegistryType("Feature", typeof(FeatureConfigurationRegistry)),
        },
        ExplicitPolicies =
        {
            SingleText(
                "Desktop_ProductKey",
                "Compare",
                "ProductKey",
                "Desktop_ProductKey",
                "Desktop_ProductKey_Explain",
                "Desktop_ProductKey",
                "Desktop_ProductKey_Label",
                "SupportedOn_Desktop_2_1",
                DesktopCategory,
                maxLength: 29),

            SingleEnum(
                "Desktop_sendExceptionReports",
                "Exceptions",
                "sendExceptionReports",
                "Desktop_sendExceptionReports",
                "Desktop_sendExceptionReports_Explain",
                "Desktop_sendExceptionReports",
                "Desktop_sendExceptionReports_Label",
                "SupportedOn_Desktop_2_1",
                DesktopCategory,
                enumRequired: true,
                defaultEnumItem: 0, // AlwaysSend
                enumItemKeys: new[] { "Desktop_sendExceptionReports_AlwaysSend", "Desktop_sendExceptionReports_NeverSend" },
                enumMemberNames: new[] { "AlwaysSend", "NeverSend" }),

            SingleEnum(
                "Desktop_CompareWindowSummaryPolicy",
                "Feature",
                "CompareWindowSummaryPolicy",
                "Desktop_CompareWindowSummaryPolicy",
                "Desktop_CompareWindowSummaryPolicy_Explain",
                "Desktop_CompareWindowSummaryPolicy",
                "Desktop_CompareWindowSummaryPolicy_Label",
                "SupportedOn_Desktop_25_2_0",
                DesktopCategory,
                enumRequired: true,
                defaultEnumItem: 0, // ShowExpanded
                enumItemKeys:
                new[]
                {
                    "Desktop_CompareWindowSummaryPolicy_ShowExpanded",
                    "Desktop_CompareWindowSummaryPolicy_ShowCollapsed",
                    "Desktop_CompareWindowSummaryPolicy_Hidden",
                },
                enumMemberNames: new[] { "ShowExpanded", "ShowCollapsed", "Hidden" }),

            SingleEnum(
                "Desktop_StartOnStartupOption",
                "Compare",
                "StartOnStartupOption",
                "Desktop_StartOnStartupOption",
                "Desktop_StartOnStartupOption_Explain",
                "Desktop_StartOnStartupOption",
                "Desktop_StartOnStartupOption_Label",
                "SupportedOn_Desktop_2_13",
                DesktopCategory,
                enumRequired: true,
                defaultEnumItem: 0,
                enumItemKeys:
                new[]
                {
                    "Desktop_StartOnStartupOption_Start",
                    "Desktop_StartOnStartupOption_NotStart",
                    "Desktop_StartOnStartupOption_SilentStart",
                },
                enumMemberNames: new[] { "Start", "NotStart", "Silent" }),

            SingleEnum(
                "Desktop_DocxConversionEngine",
                "Compare",
                "DocxConversionEngine",
                "Desktop_DocxConversionEngine",
                "Desktop_DocxConversionEngine_Explain",
                "Desktop_DocxConversionEngine",
                "Desktop_DocxConversionEngine_Label",
                "SupportedOn_Desktop_2_13",
                DesktopCategory,
                enumRequired: false,
                defaultEnumItem: 0,
                enumItemKeys:
                new[]
                {
                    "Desktop_DocxConversionEngine_Default",
                    "Desktop_DocxConversionEngine_Office",
                    "Desktop_DocxConversionEngine_Internal",
                },
                enumMemberNames: new[] { "Default", "Office", "Internal" }),

            SingleEnum(
                "Desktop_PdfToDocxConversionEngine",
                "Compare",
                "PdfToDocxConversionEngineV2",
                "Desktop_PdfToDocxConversionEngine",
                "Desktop_PdfToDocxConversionEngine_Explain",
                "Desktop_PdfToDocxConversionEngine",
                "Desktop_PdfToDocxConversionEngine_Label",
                "SupportedOn_Desktop_25_9",
                DesktopCategory,
                enumRequired: false,
                defaultEnumItem: 0,
                enumItemKeys:
                new[]
                {
                    "Desktop_PdfToDocxConversionEngine_Default",
                    "Desktop_PdfToDocxConversionEngine_Apryse",
                    "Desktop_PdfToDocxConversionEngine_Office",
                    "Desktop_PdfToDocxConversionEngine_Internal",
                },
                enumMemberNames: new[] { "Default", "Apryse", "Office", "Internal" }),

            SingleBoolean(
                "Desktop_PreserveWordCommentsInPdfConversion",
                "Feature",
                "PreserveWordCommentsInPdfConversion",
                "Desktop_PreserveWordCommentsInPdfConversion",
                "Desktop_PreserveWordCommentsInPdfConversion_Explain",
                "SupportedOn_Desktop_26_1_0",
                DesktopCategory),
        }
    };

    /// <summary>
    /// "DesktopLegal" is the GroupFilter and category id of the DesktopLegal catalog and the
    /// CategoryRef of every policy that BuildLegalPolicies and RedlineProfile create. Because it is
    /// a compile-time constant, those static initialisers can use it wherever it is declared.
    /// </summary>
    internal const string LegalCategory = "DesktopLegal";

    //
    // Enum item inventories; item keys and member names share the same order.
    //

    private static readonly string[] AfterCompareActionItems =
    {
        "Feature_AfterCompareAction_Ask", // 0
        "Feature_AfterCompareAction_Open", // 1
        "Feature_AfterCompareAction_Save", // 2
    };

    /// <summary>
    /// These member names line up by index with AfterCompareActionItems, so index 0 pairs the Ask
    /// item key with "ask". Desktop_AfterCompareAction uses defaultEnumItem 0, which selects that
    /// pair. Static fields initialise in declaration order, and BuildLegalPolicies reads these
    /// arrays while DesktopLegal is being initialised. They must therefore stay declared above
    /// DesktopLegal, or that call would see null references.
    /// </summary>
    private static readonly string[] AfterCompareActionValues
        = { "ask", "open", "save" };

    /// <summary>
    /// Ten item keys, indices 0 to 9, used in this file only by
    /// Desktop_AdminDefaultComparisonOutput. Each index must match the entry at the same index in
    /// AdminDefaultComparisonOutputValues, so an insertion here needs the matching insertion there.
    /// Like the after-compare arrays, this one must stay above DesktopLegal so it is already set
    /// when BuildLegalPolicies runs.
    /// </summary>
    private static readonly string[] AdminDefaultComparisonOutputItems =
    {
        "Feature_AdminDefaultComparisonOutput_Redline", // 0
        "Feature_AdminDefaultComparisonOutput_TrackChangesWord", // 1
        "Feature_AdminDefaultComparisonOutput_RedlineDocx", // 2
        "Feature_AdminDefaultComparisonOutput_Lornetec", // 3
        "Feature_AdminDefaultComparisonOutput_RedlineExcel", // 4
        "Feature_AdminDefaultComparisonOutput_RedlinePowerpoint", // 5
        "Feature_AdminDefaultComparisonOutput_DeparturesTable", // 6
        "Feature_AdminDefaultComparisonOutput_ChangedPages", // 7
        "Feature_AdminDefaultComparisonOutput_TextOnly", // 8
        "Feature_AdminDefaultComparisonOutput_NativeOffice", // 9
    };

    /// <summary>
    /// Registry member names for the default-output enum, index-aligned with the item keys above.
    /// For example, item 3, "Feature_AdminDefaultComparisonOutput_Lornetec", maps to "Lornetec",
    /// and the policy's defaultEnumItem of 0 selects "Redline".
    /// </summary>
    private static readonly string[] AdminDefaultComparisonOutputValues =
    {
        "Redline", // 0
        "TrackChangesWord", // 1
        "RedlineDocx", // 2
        "Lornetec", // 3
        "RedlineExcel", // 4
        "RedlinePowerpoint", // 5
        "DeparturesTable", // 6
        "ChangedPages", // 7
        "TextOnly", // 8
        "NativeOffice", // 9
    };

    //
    // Desktop Legal: legal policy block.
    //
    public static readonly PolicyDefinition DesktopLegal = new PolicyDefinition
    {
        TargetNamespace = "Lornetec.Policies.DesktopLegal",
        TargetPrefix = "desktoplegal",
        OutputBaseName = "ElraVanLegal",
        ResourceManager = AdminTemplateResources.DesktopLegal,
        GroupFilter = LegalCategory,

        UsingNamespaces = { new PolicyUsingRef("lornetec", "Lornetec.Policies") },
        Categories =
        {
            new PolicyCategory(LegalCategory, DesktopCategory)
            {
                // As in the Desktop catalog, the prefix resolves through this catalog's
                // UsingNamespaces entry to Root. The legal category therefore appears under the
                // same top-level category and depends on Lornetec.admx being deployed with it.
                ParentCategoryRef = "lornetec:Lornetec",
            },
        },
        SupportedOn =
        {
            new PolicySupportedOn("SupportedOn_Desktop_2_7", "SupportedOn_Desktop_2_7"),
            new PolicySupportedOn("SupportedOn_Desktop_2_8", "SupportedOn_Desktop_2_8"),
            new PolicySupportedOn("SupportedOn_Desktop_2_9", "SupportedOn_Desktop_2_9"),
            new PolicySupportedOn("SupportedOn_Desktop_2_10", "SupportedOn_Desktop_2_10"),
            new PolicySupportedOn("SupportedOn_Desktop_2_11", "SupportedOn_Desktop_2_11"),
            new PolicySupportedOn("SupportedOn_Desktop_2_12", "SupportedOn_Desktop_2_12"),
            new PolicySupportedOn("SupportedOn_Desktop_2_13_1", "SupportedOn_Desktop_2_13_1"),
            new PolicySupportedOn("SupportedOn_Desktop_2_14", "SupportedOn_Desktop_2_14"),
            new PolicySupportedOn("SupportedOn_Desktop_2_15", "SupportedOn_Desktop_2_15"),
            new PolicySupportedOn("SupportedOn_Desktop_2_15_200", "SupportedOn_Desktop_2_15_200"),
            new PolicySupportedOn("SupportedOn_Desktop_2_15_300", "SupportedOn_Desktop_2_15_300"),
            new PolicySupportedOn("SupportedOn_Desktop_24_7_0", "SupportedOn_Desktop_24_7_0"),
            new PolicySupportedOn("SupportedOn_Desktop_24_7_200", "SupportedOn_Desktop_24_7_200"),
            new PolicySupportedOn("SupportedOn_Desktop_24_8_0", "SupportedOn_Desktop_24_8_0"),
            new PolicySupportedOn("SupportedOn_Desktop_24_8_2", "SupportedOn_Desktop_24_8_2"),
            new PolicySupportedOn("SupportedOn_Desktop_24_10", "SupportedOn_Desktop_24_10"),
            new PolicySupportedOn("SupportedOn_Desktop_24_11_100", "SupportedOn_Desktop_24_11_100"),
            new PolicySupportedOn("SupportedOn_Desktop_25_1_0", "SupportedOn_Desktop_25_1_0"),
            new PolicySupportedOn("SupportedOn_Desktop_25_2_0", "SupportedOn_Desktop_25_2_0"),
            new PolicySupportedOn("SupportedOn_Desktop_25_3_0", "SupportedOn_Desktop_25_3_0"),
            new PolicySupportedOn("SupportedOn_Desktop_25_4_0", "SupportedOn_Desktop_25_4_0"),
            new PolicySupportedOn("SupportedOn_Desktop_25_5_2", "SupportedOn_Desktop_25_5_2"),
            new PolicySupportedOn("SupportedOn_Desktop_25_6_1", "SupportedOn_Desktop_25_6_1"),
            new PolicySupportedOn("SupportedOn_Desktop_25_6_2", "SupportedOn_Desktop_25_6_2"),
            new PolicySupportedOn("SupportedOn_Desktop_25_6_3", "SupportedOn_Desktop_25_6_3"),
            new PolicySupportedOn("SupportedOn_Desktop_25_10_0", "SupportedOn_Desktop_25_10_0"),
            new PolicySupportedOn("SupportedOn_Desktop_26_1_0", "SupportedOn_Desktop_26_1_0"),
            new PolicySupportedOn("SupportedOn_Desktop_26_5_0", "SupportedOn_Desktop_26_5_0"),
            new PolicySupportedOn("SupportedOn_Desktop_26_6_0", "SupportedOn_Desktop_26_6_0"),
            new PolicySupportedOn("SupportedOn_Desktop_26_9_0", "SupportedOn_Desktop_26_9_0"),
            new PolicySupportedOn("SupportedOn_Desktop_26_10_0", "SupportedOn_Desktop_26_10_0"),
            new PolicySupportedOn("SupportedOn_Desktop_26_11_1", "SupportedOn_Desktop_26_11_1"),
        },
        RegistryTypes =
        {
            new PolicyRegistryType("Feature", typeof(FeatureConfigurationRegistry)),
            new PolicyRegistryType("Frontend", typeof(FrontendConfigurationRegistry)),
            new PolicyRegistryType("Compare", typeof(Configuration.Settings)),
        },
        ExplicitPolicies = BuildLegalPolicies(),
    };

    //
    // Shared Key helper: all namespaces live under Software\Policies\Lornetec.
    //
    private static string Key(string ns) => $@"Software\Policies\Lornetec\{ns}";

    //
    // --- Shared policy factory helpers -------------------------------------
    //
    // Centralise construction of the various policy shapes so the retained
    // explicit-policy tables stay readable.
    //

    // single boolean value without presentation element.
    private static ManagedPolicyModel SingleBoolean(
        string name,
        string registryNamespace,
        string valueName,
        string displayNameKey,
        string explainTextKey,
        string supportedOnRef,
        string categoryRef,
        PolicyClass tierScope = PolicyClass.User,
        object? defaultValue = null)
    {
        // The tierScope argument, a PolicyClass defaulting to User, only sets the policy's Class.
        // No caller in this file passes it, so every boolean policy built here is user-class.
        // PresentationId reuses the policy name, so each boolean policy gets its own presentation
        // id.
        return new ManagedPolicyModel
        {
            Name = name,
            RegistryKey = Key(registryNamespace),
            Class = tierScope,
            SupportedOnRef = supportedOnRef,
            CategoryRef = categoryRef,
            DisplayNameKey = displayNameKey,
            ExplainTextKey = explainTextKey,
            PresentationId = name,
            Elements = new[]
            {
                new ManagedElementModel
                {
                    // ElementId also reuses the policy name, and the element's TierScope is fixed
                    // at UserOnly whatever Class the policy gets. DefaultValue is passed through
                    // as given. Callers that omit it, such as Desktop_AdminBaseProfilesOnly and
                    // Desktop_PreserveWordCommentsInPdfConversion, leave it null.
                    ElementId = name,
                    ValueName = valueName,
                    Type = ManagedValueType.Bool,
                    TierScope = TierScope.UserOnly,
                    DefaultValue = defaultValue,
                },
            },
        };
    }

    // text ADMX element. single presentation element with label and optional max length.
    private static ManagedPolicyModel SingleText(
        string name,
        string registryNamespace,
        string valueName,
        string displayNameKey,
        string explainTextKey,
        string presentationTextKey,
        string presentationTextPresentationLabel,
        string supportedOnRef,
        string categoryRef,
        int? maxLength = null,
        object? defaultValue = null)
    {
        // Every text policy built here is user-class, with its key under
        // Software\Policies\Lornetec\{registryNamespace}.
        return new ManagedPolicyModel
        {
            Name = name,
            RegistryKey = Key(registryNamespace),
            Class = PolicyClass.User,
            SupportedOnRef = supportedOnRef,
            CategoryRef = categoryRef,
            DisplayNameKey = displayNameKey,
            ExplainTextKey = explainTextKey,
            PresentationId = presentationTextKey,
            Elements = new[]
            {
                new ManagedElementModel
                {
                    // The element id equals PresentationId, so the presentation and its one text
                    // box share presentationTextKey. MaxLength is null only when a caller omits
                    // it. Every call in this file supplies one, from 29 for Desktop_ProductKey up
                    // to 4096 for the endpoints CSV and the base redline profile.
                    ElementId = presentationTextKey,
                    ValueName = valueName,
                    Type = ManagedValueType.Text,
                    TierScope = TierScope.UserOnly,
                    PresentationLabelKey = presentationTextPresentationLabel,
                    MaxLength = maxLength,
                    DefaultValue = defaultValue,
                },
            },
        };
    }

    // enum policy: <enum> element + single value key; item keys map to registry member names.
    private static ManagedPolicyModel SingleEnum(
        string name,
        string registryNamespace,
        string valueName,
        string displayNameKey,
        string explainTextKey,
        string presentationTextKey,
        string presentationTextPresentationLabel,
        string supportedOnRef,
        string categoryRef,
        bool enumRequired,
        int defaultEnumItem,
        string[] enumItemKeys,
        string[] enumMemberNames,
        bool enumNoSort = true,
        TierScope tierScope = TierScope.UserOnly,
        bool enumAllowsUnset = false)
    {
        // Class is always User here, and the tierScope parameter only reaches the element's
        // TierScope. So Desktop_AdminDefaultComparisonOutput yields a user-class policy whose
        // element is AdminManaged, while every other enum in this file keeps a UserOnly element.
        return new ManagedPolicyModel
        {
            Name = name,
            RegistryKey = Key(registryNamespace),
            Class = PolicyClass.User,
            SupportedOnRef = supportedOnRef,
            CategoryRef = categoryRef,
            DisplayNameKey = displayNameKey,
            ExplainTextKey = explainTextKey,
            PresentationId = presentationTextKey,
            Elements = new[]
            {
                new ManagedElementModel
                {
                    // enumItemKeys[i] and enumMemberNames[i] describe the same item, and
                    // defaultEnumItem indexes into both. For Desktop_CompareWindowSummaryPolicy,
                    // index 0 pairs the ShowExpanded key with "ShowExpanded". The arrays and index
                    // are passed on without checks here, so callers must keep the two lengths
                    // equal and the index in range. EnumNoSort is true for every call in this
                    // file, which keeps the listed order.
                    ElementId = presentationTextKey,
                    ValueName = valueName,
                    Type = ManagedValueType.Enum,
                    TierScope = tierScope,
                    PresentationLabelKey = presentationTextPresentationLabel,
                    EnumRequired = enumRequired,
                    EnumNoSort = enumNoSort,
                    DefaultEnumItem = defaultEnumItem,
                    EnumItemKeys = enumItemKeys,
                    EnumMemberNames = enumMemberNames,
                    EnumAllowsUnset = enumAllowsUnset,
                },
            },
        };
    }

    //
    // Legal policies: http-listener, iManage, after-compare, output and redline profile entries.
    //
    private static List<ManagedPolicyModel> BuildLegalPolicies()
    {
        // A new list is filled on each call, and its insertion order becomes the order of
        // DesktopLegal.ExplicitPolicies. The order is the two HttpListener entries, then the eight
        // Feature entries, then four RedlineProfiles entries, then the nine numbered profiles.
        var list = new List<ManagedPolicyModel>();

        // Value name and default come from HttpListenerConfigurationRegistry.CommunicationPort, so
        // the policy uses the same value name and default that the registry class declares. The
        // key resolves to Software\Policies\Lornetec\HttpListener, and the text is capped at 62
        // characters.
        list.Add(SingleText(
            name: "Desktop_CommunicationPort",
            registryNamespace: "HttpListener",
            valueName: HttpListenerConfigurationRegistry.CommunicationPort.Key,
            displayNameKey: "Feature_CommunicationPort",
            explainTextKey: "Feature_CommunicationPort_Explain",
            presentationTextKey: "Feature_CommunicationPort",
            presentationTextPresentationLabel: "Feature_CommunicationPort_Label",
            supportedOnRef: "SupportedOn_Desktop_2_10",
            categoryRef: LegalCategory,
            maxLength: 62,
            defaultValue: HttpListenerConfigurationRegistry.CommunicationPort.DefaultValue));

        // Boolean partner of the port policy in the same HttpListener key, with value name and
        // default from HttpListenerConfigurationRegistry.CommunicationEnabled. As with every
        // SingleBoolean call, it becomes a user-class policy with a UserOnly element.
        list.Add(SingleBoolean(
            name: "Desktop_CommunicationEnabled",
            registryNamespace: "HttpListener",
            valueName: HttpListenerConfigurationRegistry.CommunicationEnabled.Key,
            displayNameKey: "Feature_CommunicationEnabled",
            explainTextKey: "Feature_CommunicationEnabled_Explain",
            supportedOnRef: "SupportedOn_Desktop_2_10",
            categoryRef: LegalCategory,
            defaultValue: HttpListenerConfigurationRegistry.CommunicationEnabled.DefaultValue));

        // iManage backend behavior toggles.
        list.Add(SingleText(
            name: "Desktop_Feature_ImanageEndpointsCsvPolicy",
            registryNamespace: "Feature",
            valueName: ImanageConfigurationRegistry.ImanageEndpointsCsvPolicy.Key,
            displayNameKey: "Feature_ImanageEndpointsCsvPolicy",
            explainTextKey: "Feature_ImanageEndpointsCsvPolicy_Explain",
            presentationTextKey: "Feature_ImanageEndpointsCsvPolicy",
            presentationTextPresentationLabel: "Feature_ImanageEndpointsCsvPolicy_Label",
            supportedOnRef: "SupportedOn_Desktop_25_10_0",
            categoryRef: LegalCategory,
            maxLength: 4096,
            defaultValue: ImanageConfigurationRegistry.ImanageEndpointsCsvPolicy.DefaultValue));

        // Value name and default come from ImanageConfigurationRegistry.ImanageOnPremisesClientId,
        // and the value lands in the Feature key rather than a namespace of its own. Its
        // supportedOnRef, SupportedOn_Desktop_2_7, is the first entry in this catalog's
        // SupportedOn list, and the text is capped at 62 characters.
        list.Add(SingleText(
            name: "Desktop_ImanageOnPremiseClientId",
            registryNamespace: "Feature",
            valueName: ImanageConfigurationRegistry.ImanageOnPremisesClientId.Key,
            displayNameKey: "Feature_ImanageOnPremisesClientId",
            explainTextKey: "Feature_ImanageOnPremisesClientId_Explain",
            presentationTextKey: "Feature_ImanageOnPremisesClientId",
            presentationTextPresentationLabel: "Feature_ImanageOnPremisesClientId_Label",
            supportedOnRef: "SupportedOn_Desktop_2_7",
            categoryRef: LegalCategory,
            maxLength: 62,
            defaultValue: ImanageConfigurationRegistry.ImanageOnPremisesClientId.DefaultValue));

        // This policy and the next both write into the Feature key with value names taken from
        // ImanageConfigurationRegistry. Their supported-on ids, SupportedOn_Desktop_26_5_0 and
        // SupportedOn_Desktop_26_6_0, are both declared in this catalog's list, and any new
        // reference added here must be declared there too.
        list.Add(SingleBoolean(
            name: "Feature_ImanageUseSystemBrowserForSignin",
            registryNamespace: "Feature",
            valueName: ImanageConfigurationRegistry.ImanageUseSystemBrowserForSignin.Key,
            displayNameKey: "Imanage_UseSystemBrowser",
            explainTextKey: "Imanage_UseSystemBrowser_Explain",
            supportedOnRef: "SupportedOn_Desktop_26_5_0",
            categoryRef: LegalCategory,
            defaultValue: ImanageConfigurationRegistry.ImanageUseSystemBrowserForSignin.DefaultValue));

        // Pairs with the system-browser sign-in policy above. The value name
        // ImanageSystemBrowserSkipConfirm.Key and its default come from the same registry class,
        // so renaming that registry entry renames this policy's value with it.
        list.Add(SingleBoolean(
            name: "Feature_ImanageSkipSystemBrowserConfirm",
            registryNamespace: "Feature",
            valueName: ImanageConfigurationRegistry.ImanageSystemBrowserSkipConfirm.Key,
            displayNameKey: "Imanage_SkipSystemBrowserConfirm",
            explainTextKey: "Imanage_SkipSystemBrowserConfirm_Explain",
            supportedOnRef: "SupportedOn_Desktop_26_6_0",
            categoryRef: LegalCategory,
            defaultValue: ImanageConfigurationRegistry.ImanageSystemBrowserSkipConfirm.DefaultValue));

        // Another Feature-key boolean sourced from ImanageConfigurationRegistry. DefaultValue is
        // that entry's DefaultValue, which SingleBoolean places on the element unchanged.
        list.Add(SingleBoolean(
            name: "Desktop_TrackChangesOutputUploadAsImanageNewVersionEnabled",
            registryNamespace: "Feature",
            valueName: ImanageConfigurationRegistry.TrackChangesOutputUploadAsImanageNewVersionEnabled.Key,
            displayNameKey: "Feature_TrackChangesOutputUploadAsImanageNewVersionEnabled",
            explainTextKey: "Feature_TrackChangesOutputUploadAsImanageNewVersionEnabled_Explain",
            supportedOnRef: "SupportedOn_Desktop_2_10",
            categoryRef: LegalCategory,
            defaultValue: ImanageConfigurationRegistry.TrackChangesOutputUploadAsImanageNewVersionEnabled.DefaultValue));

        // Same shape as the previous boolean, differing in its value name and in requiring
        // SupportedOn_Desktop_25_4_0.
        list.Add(SingleBoolean(
            name: "Desktop_SaveImanageFileWithRelatedEnabled",
            registryNamespace: "Feature",
            valueName: ImanageConfigurationRegistry.SaveImanageFileWithRelatedEnabled.Key,
            displayNameKey: "Feature_SaveImanageFileWithRelatedEnabled",
            explainTextKey: "Feature_SaveImanageFileWithRelatedEnabled_Explain",
            supportedOnRef: "SupportedOn_Desktop_25_4_0",
            categoryRef: LegalCategory,
            defaultValue: ImanageConfigurationRegistry.SaveImanageFileWithRelatedEnabled.DefaultValue));

        // Unlike the registry-sourced entries above, the value name is the literal
        // "AfterCompareAction". enumRequired is true, and defaultEnumItem 0 picks "ask". The
        // explicit enumNoSort and tierScope arguments equal SingleEnum's defaults, so the items
        // keep the Ask, Open, Save order and the element stays UserOnly.
        list.Add(SingleEnum(
            name: "Desktop_AfterCompareAction",
            registryNamespace: "Feature",
            valueName: "AfterCompareAction",
            displayNameKey: "Feature_AfterCompareAction",
            explainTextKey: "Feature_AfterCompareAction_Explain",
            presentationTextKey: "Feature_AfterCompareAction",
            presentationTextPresentationLabel: "Feature_AfterCompareAction_Label",
            supportedOnRef: "SupportedOn_Desktop_26_5_0",
            categoryRef: LegalCategory,
            enumRequired: true,
            defaultEnumItem: 0,
            enumItemKeys: AfterCompareActionItems,
            enumMemberNames: AfterCompareActionValues,
            enumNoSort: true,
            tierScope: TierScope.UserOnly));

        // The only enum here with an AdminManaged element, and the only call in this file that
        // sets enumAllowsUnset. Index 0 of the ten item and value pairs selects "Redline" as the
        // default.
        list.Add(SingleEnum(
            name: "Desktop_AdminDefaultComparisonOutput",
            registryNamespace: "Feature",
            valueName: "AdminDefaultComparisonOutput",
            displayNameKey: "Feature_AdminDefaultComparisonOutput",
            explainTextKey: "Feature_AdminDefaultComparisonOutput_Explain",
            presentationTextKey: "Feature_AdminDefaultComparisonOutput",
            presentationTextPresentationLabel: "Feature_AdminDefaultComparisonOutput_Label",
            supportedOnRef: "SupportedOn_Desktop_26_9_0",
            categoryRef: LegalCategory,
            enumRequired: true,
            defaultEnumItem: 0,
            enumItemKeys: AdminDefaultComparisonOutputItems,
            enumMemberNames: AdminDefaultComparisonOutputValues,
            enumNoSort: true,
            tierScope: TierScope.AdminManaged,
            enumAllowsUnset: true));

        // No defaultValue is given, so the element's DefaultValue stays null. This entry and the
        // following RedlineProfiles entries share Software\Policies\Lornetec\RedlineProfiles with
        // the numbered profiles added by the loop below. Their value names must not collide with
        // AdminRedlineProfileN or AdminRedlineProfileNTeam.
        list.Add(SingleText(
            name: "Desktop_RedlineBaseProfile",
            registryNamespace: "RedlineProfiles",
            valueName: "BaseRedlineProfile",
            displayNameKey: "RedlineProfiles_RedlineBaseProfile",
            explainTextKey: "RedlineProfiles_RedlineBaseProfile_Explain",
            presentationTextKey: "RedlineProfiles_RedlineBaseProfile",
            presentationTextPresentationLabel: "RedlineProfiles_RedlineBaseProfile_Label",
            supportedOnRef: "SupportedOn_Desktop_2_15_300",
            categoryRef: LegalCategory,
            maxLength: 4096));
        // Profile name text capped at 100 characters. It is supported on SupportedOn_Desktop_2_9,
        // the same id each numbered profile uses.
        list.Add(SingleText(
            name: "Desktop_DefaultRedlineProfileName",
            registryNamespace: "RedlineProfiles",
            valueName: "DefaultProfileName",
            displayNameKey: "RedlineProfiles_DefaultProfileName",
            explainTextKey: "RedlineProfiles_DefaultProfileName_Explain",
            presentationTextKey: "RedlineProfiles_DefaultProfileName",
            presentationTextPresentationLabel: "RedlineProfiles_DefaultProfileName_Label",
            supportedOnRef: "SupportedOn_Desktop_2_9",
            categoryRef: LegalCategory,
            maxLength: 100));
        // Team name text, also capped at 100 characters, the same limit as the team element of
        // each numbered profile.
        list.Add(SingleText(
            name: "Desktop_UserTeamName",
            registryNamespace: "RedlineProfiles",
            valueName: "UserTeamName",
            displayNameKey: "RedlineProfiles_UserTeamName",
            explainTextKey: "RedlineProfiles_UserTeamName_Explain",
            presentationTextKey: "RedlineProfiles_UserTeamName",
            presentationTextPresentationLabel: "RedlineProfiles_UserTeamName_Label",
            supportedOnRef: "SupportedOn_Desktop_2_9",
            categoryRef: LegalCategory,
            maxLength: 100));

        // Boolean in RedlineProfiles with no default, so DefaultValue is null. Like every
        // SingleBoolean here, it becomes a user-class policy with a UserOnly element.
        list.Add(SingleBoolean(
            name: "Desktop_AdminBaseProfilesOnly",
            registryNamespace: "RedlineProfiles",
            valueName: "AdminBaseProfilesOnly",
            displayNameKey: "RedlineProfiles_AdminBaseProfilesOnly",
            explainTextKey: "RedlineProfiles_AdminBaseProfilesOnly_Explain",
            supportedOnRef: "SupportedOn_Desktop_2_11",
            categoryRef: LegalCategory));

        // numbered Admin-Profile extension mechanism, 1-9
        for (int i = 1; i <= 9; i++)
        {
            // i runs from 1 to 9 inclusive, adding nine policies, Desktop_RedlineProfile1 through
            // Desktop_RedlineProfile9, after the fixed entries. Each call builds a separate model.
            // Raising the bound adds more numbered value names in the same key, and each new n
            // also references the display-name key RedlineProfiles_AdminRedlineProfile{n}.
            list.Add(RedlineProfile(i));
        }

        // Returns fourteen fixed policies plus the nine numbered profiles, twenty-three in all,
        // which DesktopLegal takes as its ExplicitPolicies.
        return list;
    }

    // individual RedlineProfileN/TeamName pair for N in 1..9: shared admin namespace
    private static ManagedPolicyModel RedlineProfile(int n) => new()
    {
        Name = $"Desktop_RedlineProfile{n}",
        RegistryKey = Key("RedlineProfiles"),
        Class = PolicyClass.User,
        SupportedOnRef = "SupportedOn_Desktop_2_9",
        CategoryRef = LegalCategory,
        DisplayNameKey = $"RedlineProfiles_AdminRedlineProfile{n}",
        ExplainTextKey = "RedlineProfiles_AdminRedlineProfile_Explain",
        PresentationId = "RedlineProfiles_AdminRedlineProfile",
        Elements = new[]
        {
            new ManagedElementModel
            {
                // Both elements of a numbered profile policy share these fixed element IDs and the
                // one presentation, "RedlineProfiles_AdminRedlineProfile". Only the registry value
                // names carry N, so profile 3 writes AdminRedlineProfile3 and
                // AdminRedlineProfile3Team under Software\Policies\Lornetec\RedlineProfiles.
                // Element IDs only need to be unique within a single policy, so reusing them
                // across the nine policies is allowed. Changing one of them means changing the
                // shared presentation and the label resource keys too.
                ElementId = "RedlineProfiles_AdminRedlineProfile",
                ValueName = $"AdminRedlineProfile{n}",
                Type = ManagedValueType.Text,
                TierScope = TierScope.AdminManaged,
                PresentationLabelKey = "RedlineProfiles_AdminRedlineProfile_Label",
                MaxLength = 4096,
            },
            new ManagedElementModel
            {
                ElementId = "RedlineProfiles_AdminRedlineProfileTeamName",
                ValueName = $"AdminRedlineProfile{n}Team",
                Type = ManagedValueType.Text,
                TierScope = TierScope.AdminManaged,
                PresentationLabelKey = "RedlineProfiles_AdminRedlineProfileTeamName_Label",
                MaxLength = 100,
            },
        },
    };
}
