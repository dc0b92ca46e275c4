using Lornetec.CompareRunner;
using Lornetec.CompareTool.Configuration;
using Lornetec.Docx.Common;
using Lornetec.Dms;
using Lornetec.Licensing.Validation;
using Lornetec.Office.InstallationInfo;

namespace Lornetec.CompareTool.Activation;

/// <summary>
/// Per-user feature-access oracle that consumers of the compare product
/// should query when deciding whether to show or enable a feature.
///
/// Settings are read on every query, so changes to them take effect
/// mid-process.
///
/// Construction:
///
///   - <see cref="From(LicenseSnapshot, IUserFeatureSettings, IOfficeInstallationFinder)"/>
/// </summary>
public sealed class LicensedFeatures
{
    /// <summary>
    /// Nothing is cached from these three; every property re-reads them, so one query can see a
    /// different licence or setting than the previous one.
    /// </summary>
    private readonly LicenseSnapshot _licence;
    private readonly IUserFeatureSettings _settings;
    private readonly IOfficeInstallationFinder _office;

    private LicensedFeatures(
        LicenseSnapshot licence,
        IUserFeatureSettings settings,
        IOfficeInstallationFinder office)
    {
        _licence = licence;
        _settings = settings;
        _office = office;
    }

    /// <summary>
    /// Builds a <see cref="LicensedFeatures"/> from a
    /// <see cref="LicenseSnapshot"/> and an <see cref="IUserFeatureSettings"/>.
    /// </summary>
    public static LicensedFeatures From(
        LicenseSnapshot licence,
        IUserFeatureSettings settings,
        IOfficeInstallationFinder office) =>
        new LicensedFeatures(licence, settings, office);

    /// <summary>
    /// True when the current license grants the legal-edition advanced
    /// features (redline, OCR, add-ins).
    ///
    /// Gated on the signature actually verifying: a Legal-tier claim with
    /// <see cref="LicenseSnapshot.SignatureVerified"/> false is treated as
    /// non-legal.
    ///
    /// Also gated on the status being one of the accepted ones.
    /// </summary>
    public bool IsLegalMode =>
        _licence.Tier == LicenseTier.Pro &&
        _licence.SignatureVerified &&
        _licence.Status switch
        {
            LicenseStatus.Valid
            or LicenseStatus.Lapsed
            or LicenseStatus.AuthTokenFormatInvalid24h
            or LicenseStatus.Unreadable => true,
            _ => false
        };

    /// <summary>
    /// <see cref="CompareToolMode"/> this product is rendering — Legal when
    /// the license grants legal-edition features, Default otherwise.
    /// </summary>
    public CompareToolMode Mode =>
        IsLegalMode ? CompareToolMode.Legal : CompareToolMode.Default;

    /// <summary>
    /// True when the "Output" section in the settings UI should be visible.
    /// </summary>
    public bool OutputSectionVisible => IsLegalMode;

    /// <summary>
    /// True when the redline CheckBox / FormatCombobox in the settings UI
    /// should be visible and active.
    /// </summary>
    public bool RedlineSettingsVisible => IsLegalMode;

    /// <summary>
    /// True when redline output is both licensed (Legal mode) and
    /// producible on this machine, which has an Office installation
    /// registered.
    /// </summary>
    public bool RedlineEnabled =>
        IsLegalMode && _office.GetInstallationInfo().Available;

    /// <summary>
    /// These need only Legal mode, with no admin setting or machine check, unlike redline and
    /// communication.
    /// </summary>
    public bool OcrEnabled => IsLegalMode;
    public bool AddInsEnabled => IsLegalMode;
    public bool AdvancedViewerFeaturesEnabled => IsLegalMode;
    /// <summary>
    /// Hidden when the setting is read-only even in Legal mode.
    /// </summary>
    public bool DocxConversionEngineEnabled =>
        IsLegalMode && !_settings.DocxConversionEngineReadOnly;

    /// <summary>
    /// True when the per-user communication setting is on and the
    /// license grants legal-edition features. Non-legal users never
    /// listen, irrespective of the setting.
    /// </summary>
    public bool CommunicationEnabled =>
        IsLegalMode &&
        _settings.PerUserCommunicationEnabled;

    /// <summary>
    /// True when the iManage source/destination UI should be shown. Gated on
    /// <see cref="IsValidPro"/> and the admin setting.
    /// </summary>
    public bool ImanageEnabled => IsValidPro && _settings.DmsEnabled;

    /// <summary>
    /// Auto-login toggle. Only meaningful when <see cref="ImanageEnabled"/>.
    /// </summary>
    public bool ImanageAutoLogInEnabled => ImanageEnabled && _settings.ImanageAutoLogInEnabled;

    /// <summary>
    /// "Upload as a new version of the input" output flow. Only meaningful
    /// when <see cref="ImanageEnabled"/>.
    /// </summary>
    public bool ImanageUploadAsNewVersionEnabled
        => ImanageEnabled && _settings.ImanageUploadAsNewVersionEnabled;

    /// <summary>
    /// SaveAs-with-related flag. Only meaningful when <see cref="ImanageEnabled"/>.
    /// </summary>
    public bool ImanageSaveWithRelatedEnabled =>
        ImanageEnabled && _settings.ImanageSaveWithRelatedEnabled;

    /// <summary>
    /// Pro-gated sources need Status exactly Valid, stricter than IsLegalMode, which also accepts
    /// expired-but-genuine and read-error statuses.
    /// </summary>
    public bool SharePointEnabled => IsValidPro && _settings.SharePointEnabled;
    public bool NetDocsEnabled => IsValidPro && _settings.NetDocsEnabled;
    public bool WorldoxEnabled => IsValidPro && _settings.WorldoxEnabled;
    public bool RenvobexEnabled => IsValidPro && _settings.RenvobexEnabled;
    public bool QuaritraEnabled => IsValidPro && _settings.QuaritraEnabled;

    /// <summary>
    /// True when the machine has an Office installation registered, which
    /// is what makes the "native Office" output operational. Machine
    /// capability, not a license gate.
    /// </summary>
    public bool NativeOfficeAvailable => _office.GetInstallationInfo().Available;

    /// <summary>
    /// Whether <paramref name="output"/> can actually be produced on the
    /// current license and machine.
    /// </summary>
    public bool IsOutputAccessible(ComparisonOutput output) =>
        IsOutputAccessible(output.ToDto());

    /// <summary>
    /// Every output other than track changes needs Legal mode, native Office
    /// output also needs <see cref="NativeOfficeAvailable"/>, and the user
    /// policy in <see cref="OutputAccessibility"/> applies on top.
    /// </summary>
    public bool IsOutputAccessible(ComparisonOutputDto output)
    {
        // Track changes is the only output allowed outside Legal mode; the checks run in this
        // order so the licence gate wins before the machine and policy checks.
        if (output != ComparisonOutputDto.TrackChangesWord && !IsLegalMode)
        {
            return false;
        }
        if (output == ComparisonOutputDto.NativeOffice && !NativeOfficeAvailable)
        {
            return false;
        }
        // Policy is applied last and can only narrow, never widen, what the earlier checks
        // allowed.
        return OutputAccessibility.IsOutputAccessible(output);
    }

    /// <summary>
    /// The PDF-to-DOCX engine that is licensed to run for the configured one.
    /// Outside Legal mode the machine engine (Office) is replaced with the internal one (Apryse).
    /// </summary>
    public PdfToDocxConversionEngine
        EffectivePdfToDocxConversionEngine(PdfToDocxConversionEngineDto configured) =>
        configured != PdfToDocxConversionEngineDto.Office || IsLegalMode
            ? configured.ToPdfToDocxConversionEngine()
            : PdfToDocxConversionEngine.Apryse;

    /// <summary>
    /// Whether drag/drop or paste of an input from <paramref name="source"/> is
    /// currently allowed. LocalFilesystem is always allowed; other sources require the
    /// matching integration to be enabled for this user.
    /// </summary>
    public bool IsFileSourceEnabled(FileSource source) =>
        source switch
        {
            FileSource.Local => true,
            FileSource.Imanage => ImanageEnabled,
            FileSource.SharePoint => SharePointEnabled,
            FileSource.NetDocuments => NetDocsEnabled,
            FileSource.Renvobex => RenvobexEnabled,
            FileSource.Quaritra => QuaritraEnabled,
            FileSource.Worldox => WorldoxEnabled,
            FileSource.OneDrive => _settings.OneDriveEnabled,
            _ => throw new InvalidOperationException($"unknown file source {source}"),
        };

    /// <summary>
    /// Whether the given action is currently allowed. <paramref name="source"/>
    /// distinguishes the input/output target.
    /// </summary>
    public bool IsActionEnabled(ExporterId action, ActionSource source)
    {
        // An ExporterId with no case here throws, so every new exporter value needs an explicit
        // entry.
        switch (action)
        {
            // The local (non-DMS) exporters: saving, the redline output, clipboard, email, print,
            // external apps and temp files are machine capabilities, not licensed features.
            case ExporterId.Save:
            case ExporterId.QuickSave:
            case ExporterId.Redline:
            case ExporterId.CopyToClipboard:
            case ExporterId.Email:
            case ExporterId.Print:
            case ExporterId.External:
            case ExporterId.TempFile:
                return true;

            case ExporterId.ImanageFile:
                return ImanageEnabled;
            case ExporterId.ImanageOutputExporter:
                return ImanageUploadAsNewVersionEnabled;
            case ExporterId.ImanageOutputWithRelatedExporter:
                return ImanageSaveWithRelatedEnabled;

            case ExporterId.SharePoint:
                return SharePointEnabled;

            // All NetDocs exporters share the NetDocs gate; two of them are narrowed further by
            // IsActionEnabledForInputs.
            case ExporterId.NetDocumentsFile:
            case ExporterId.NetDocumentsAttachment:
            case ExporterId.NetDocumentsAttachmentToOlder:
            case ExporterId.NetDocumentsAttachmentToNewer:
                return NetDocsEnabled;

            case ExporterId.Renvobex:
                return RenvobexEnabled;

            case ExporterId.Quaritra:
                return QuaritraEnabled;

            case ExporterId.Worldox:
                return WorldoxEnabled;

            // None: no follow-up action, nothing to gate.
            case ExporterId.None:
                return true;

            case ExporterId.OneDrive:
                // Returns false even when OneDrive is enabled as a file source, so OneDrive can be
                // an input but never an export target here.
                return false;

            default:
                throw new InvalidOperationException($"unknown action {action}");
        }
    }

    /// <summary>
    /// Whether an action is usable for the given connected inputs. Two NetDocs
    /// actions need the left or the right input respectively to come from
    /// NetDocs; every other action is unaffected by the inputs.
    /// </summary>
    public bool IsActionEnabledForInputs(
        ExporterId action,
        FileSource leftInputSource,
        FileSource rightInputSource)
    {
        // Meant to be combined with IsActionEnabled; on its own it returns true for every action
        // but the two NetDocs ones.
        switch (action)
        {
            case ExporterId.NetDocumentsAttachmentToOlder:
                return NetDocsEnabled && leftInputSource == FileSource.NetDocuments;
            case ExporterId.NetDocumentsAttachmentToNewer:
                return NetDocsEnabled && rightInputSource == FileSource.NetDocuments;

            default:
                return true;
        }
    }

    /// <summary>
    /// True when the user may use Apryse features, which requires
    /// <see cref="IsValidPro"/>.
    /// </summary>
    public bool CanUseApryse => IsValidPro;

    /// <summary>
    /// True when the user has Tungsten OCR entitlement.
    /// </summary>
    public bool CanUseTungsten => IsValidPro;

    /// <summary>
    /// True when the license status is Valid and the tier is the one
    /// <see cref="IsLegalMode"/> checks.
    /// </summary>
    public bool IsValidPro =>
    _licence.Status == LicenseStatus.Valid &&
        _licence.Tier == LicenseTier.Pro;
}
