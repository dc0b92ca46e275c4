/*
 * Supplies the add-ins settings screen with button labels and visibility flags for the Word,
 * Outlook and Excel add-ins and for the File Explorer context-menu entry. Most properties are
 * computed each time a binding reads them, by calling OfficeVsto or the license gate, so nothing
 * is cached and every read repeats the install lookup. The only mutable state is the File Explorer
 * flag; its setter also raises change notification for the label that depends on it. The commands
 * either register the context-menu entry for the current user or open a knowledge-base article.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lornetec.CompareTool.Activation;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.HelpSection;
using Lornetec.CompareTool.Setup;
using static Lornetec.CompareTool.Setup.OfficeVsto;
using Lornetec.WPF;
using log4net;

namespace Lornetec.CompareTool.SettingsUi.AddInsSettings;

public class AddInsSettingsViewModel : ObservableRecipient
{
    static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType!);
    readonly LicenseFeatureGate _licenseFeatureGate;
    readonly KnowledgeBaseService _knowledgeBaseService;
    /// <summary>
    /// Backing field for the one property on this view model that has a setter and raises change
    /// notifications.
    /// </summary>
    bool _isFileExplorerExtensionInstallationEnabled;

    public AddInsSettingsViewModel(LicenseFeatureGate licenseFeatureGate, KnowledgeBaseService knowledgeBaseService)
    {
        _licenseFeatureGate = licenseFeatureGate;
        _knowledgeBaseService = knowledgeBaseService;
        // The can-execute delegate always returns true, so the button's enabled state is never
        // driven by this command.
        InstallFileExplorerExtensionCmd = new SafeCommand(_ => InstallFileExplorerExtension(), _ => true);
    }

    /// <summary>
    /// The label depends only on the flag: false gives "Installed" and true gives "Install".
    /// </summary>
    public string InstallFileExplorerExtensionButtonContent
    {
        get
        {
            if (!IsFileExplorerExtensionInstallationEnabled)
            {
                return "Installed";
            }

            return "Install";
        }
    }

    public string WordInstalled => "Installed - v" + WordAddInInstalledVersion;

    public string WordAddInInstalledVersion => GetClickAddInVersion(VstoOfficeApp.Word, "Lornetec.CompareTool.WordAddIn");

    public string OutlookAddInInstalledVersion =>
        GetClickAddInVersion(VstoOfficeApp.Outlook, "Lornetec.CompareTool.OutlookAddIn");

    public string ExcelAddInInstalledVersion => GetClickAddInVersion(VstoOfficeApp.Excel, "Lornetec.CompareTool.ExcelAddIn");

    /// <summary>
    /// Checks user scope first and then machine scope. A version found at machine scope overwrites
    /// the user one, so machine wins when both exist. If neither scope reports a version, the
    /// result is an empty string, and WordInstalled then reads "Installed - v".
    /// </summary>
    static string GetClickAddInVersion(VstoOfficeApp app, string addInName)
    {
        var scopes = new[] { SetupShared.InstallScope.User, SetupShared.InstallScope.Machine };
        var version = "";
        foreach (var scope in scopes)
        {
            try
            {
                var wordVersion = OfficeVsto.GetAddinVersionCurrentlyInstalled(scope, app, addInName);
                if (wordVersion != null)
                {
                    version = wordVersion.ToString();
                }
            }
            catch (Exception e)
            {
                // A failure at one scope is logged, and the loop still goes on to check the other
                // scope.
                Logger.Error($"Unable to detect version for {app}", e);
            }
        }

        return version;
    }

    public string OutlookInstalled => "Installed - v" + OutlookAddInInstalledVersion;

    public string ExcelInstalled => "Installed - v" + ExcelAddInInstalledVersion;

    /// <summary>
    /// IsAddInInstalled decides whether the version label is shown. The version itself is looked up
    /// separately, so an installed add-in can still display an empty version.
    /// </summary>
    public string InstallWordAddInButtonContent
    {
        get
        {
            if (OfficeVsto.IsAddInInstalled(VstoOfficeApp.Word, "Lornetec.CompareTool.WordAddIn"))
            {
                return WordInstalled;
            }

            return "Install";
        }
    }

    public string InstallOutlookAddInButtonContent
    {
        get
        {
            if (OfficeVsto.IsAddInInstalled(VstoOfficeApp.Outlook, "Lornetec.CompareTool.OutlookAddIn"))
            {
                return OutlookInstalled;
            }

            return "Install";
        }
    }

    public string InstallExcelAddInButtonContent
    {
        get
        {
            if (OfficeVsto.IsAddInInstalled(VstoOfficeApp.Excel, "Lornetec.CompareTool.ExcelAddIn"))
            {
                return ExcelInstalled;
            }

            return "Install";
        }
    }

    public bool IsOutlookAddInInstallationEnabled => false;

    public bool IsWordAddInInstallationEnabled => false;

    public bool IsExcelAddInInstallationEnabled => false;

    public bool IsFileExplorerExtensionInstallationEnabled
    {
        get => _isFileExplorerExtensionInstallationEnabled;
        set
        {
            // Returning early on an unchanged value avoids raising notifications for a change that
            // never happened.
            if (value == _isFileExplorerExtensionInstallationEnabled)
            {
                return;
            }

            _isFileExplorerExtensionInstallationEnabled = value;
            OnPropertyChanged(nameof(IsFileExplorerExtensionInstallationEnabled));
            // InstallFileExplorerExtensionButtonContent is derived from this flag and has no
            // setter, so its change has to be raised here for bound views to refresh.
            OnPropertyChanged(nameof(InstallFileExplorerExtensionButtonContent));
        }
    }

    /// <summary>
    /// The add-in section is shown only when the license gate's mode is Legal. The mode is read
    /// again on every access.
    /// </summary>
    public bool AddInSectionVisible => _licenseFeatureGate.Mode == CompareToolMode.Legal;

    public bool OutlookJsAddInSectionVisible => true;

    public ICommand InstallFileExplorerExtensionCmd { get; }

    /// <summary>
    /// A new RelayCommand instance is created each time this property is read.
    /// </summary>
    public ICommand OpenRedlineInOutlookArticleCmd => new RelayCommand(() =>
        _knowledgeBaseService.HandleOpenKnowledgeBaseArticle(HelpArticleKey.RedlineInOutlookArticle));

    /// <summary>
    /// Registers the context-menu entry at user scope only. The installation flag is left unchanged
    /// here.
    /// </summary>
    void InstallFileExplorerExtension()
    {
        WindowsShell.RegisterContextMenuFileEntry(SetupShared.InstallScope.User);
    }
}
