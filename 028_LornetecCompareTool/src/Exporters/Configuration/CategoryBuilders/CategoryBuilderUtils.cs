/*
 * Static helpers for building next-step categories. They pick an icon and a help link from the
 * exporter's id, add DMS link extras for email in the viewer, offer a changes-report config list
 * in viewer contexts, and disable outputs a comparison cannot produce. Each helper keeps no state
 * and reads only its arguments plus the current help article provider, so calls can come in any
 * order. GetDmsLinkExtensions builds on GetDmsLink and adds the DmsLink extension only for a side
 * whose input carries a DMS link.
 */
using System.Collections.Generic;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.HelpSection;
using ElraVan.WebHost;
using Lornetec.Dms;
using Lornetec.Dms.InputFile;

namespace Lornetec.CompareTool.Exporters.Configuration.CategoryBuilders;

public static class CategoryBuilderUtils
{
    /// <summary>
    /// Gets the appropriate icon for an exporter category.
    /// </summary>
    public static ENextStepCategoryIcon GetIcon(IOutputExporter exporter)
    {
        // Save and QuickSave both map to the Save icon, and any id not listed, including
        // ImanageFile, also falls to Save. The listed cloud and DMS targets plus DownloadRemote
        // share the Upload icon.
        return exporter.Id switch
        {
            ExporterId.Email => ENextStepCategoryIcon.Mail,
            ExporterId.CustomDesktopDownload => ENextStepCategoryIcon.Open,
            ExporterId.CopyToClipboard => ENextStepCategoryIcon.Copy,
            ExporterId.Save => ENextStepCategoryIcon.Save,
            ExporterId.QuickSave => ENextStepCategoryIcon.Save,
            ExporterId.SharePoint or ExporterId.ImanageCloud or
            ExporterId.NetDocumentsCloud or ExporterId.NetDocumentsFile or
            ExporterId.NetDocumentsCabinet or ExporterId.NetDocumentsDrive or
            ExporterId.Worldox or ExporterId.Renvobex or ExporterId.DownloadRemote
                => ENextStepCategoryIcon.Upload,
            _ => ENextStepCategoryIcon.Save
        };
    }

    /// <summary>
    /// Gets the help link for an exporter category.
    /// </summary>
    public static string GetHelpLink(IOutputExporter exporter, ExportCapabilities capabilities)
    {
        // Determine if this is a redline operation for context-specific help
        var isRedlineOperation = capabilities.OutputType.ToComparisonOutputType() == ComparisonOutputType.Redline;
        
        // Map the exporter to its help article
        var helpKey = exporter.Id switch
        {
            ExporterId.SharePoint => HelpArticleKey.StreamlinePanelSaveSharePointOption,
            ExporterId.Renvobex => HelpArticleKey.StreamlinePanelSaveRenvobexOption,
            ExporterId.CustomDesktopDownload => HelpArticleKey.StreamlinePanelPrintOption,
            ExporterId.Save => isRedlineOperation 
                ? HelpArticleKey.StreamlinePanelRedlineOpenOutput 
                : HelpArticleKey.HelpPage,
            ExporterId.CopyToClipboard => HelpArticleKey.StreamlinePanelCopyToClipboardOption,
            ExporterId.ImanageFile or ExporterId.ImanageCloud => HelpArticleKey.StreamlinePanelSaveImanageOption,
            ExporterId.NetDocumentsFile or ExporterId.NetDocumentsCloud or 
            ExporterId.NetDocumentsDrive or ExporterId.NetDocumentsCabinet => HelpArticleKey.StreamlinePanelSaveNetDocumentsOption,
            ExporterId.Email => HelpArticleKey.EmailingComparisonOutputs,
            ExporterId.DownloadRemote => HelpArticleKey.HelpPage,
            ExporterId.NotifyDms or ExporterId.QuickSave => HelpArticleKey.StreamlinePanelSaveOption,
            ExporterId.Worldox => HelpArticleKey.StreamlinePanelSaveWorldoxOption,
            _ => isRedlineOperation 
                ? HelpArticleKey.RedlineHome
                : HelpArticleKey.HelpPage
        };
        
        // If the provider has no article for the chosen key, the general help page link is
        // returned instead. For example, the Save exporter in a redline asks for the redline
        // open-output article and gets the help page link only when that entry is absent.
        return HelpArticleProvider.Current.TryGetValue(helpKey, out var helpLink) 
            ? helpLink 
            : HelpArticleProvider.Current[HelpArticleKey.HelpPage];
    }

    /// <summary>
    /// Gets the DMS link for viewer contexts.
    /// </summary>
    public static string? GetDmsLink(ExportComparisonContext context, bool isLeft)
    {
        // Returns null outside the viewer or when no viewer context exists, so those callers never
        // get a DMS link.
        if (!context.IsViewer || context.ViewerContext == null) return null;
        
        // A side whose input is not a DMS input file also yields null, as does a DMS file whose
        // link is null.
        return isLeft 
            ? (context.ViewerContext.LeftInput as IDmsInputFile)?.DmsLink
            : (context.ViewerContext.RightInput as IDmsInputFile)?.DmsLink;
    }

    /// <summary>
    /// Gets the changes report config items.
    /// </summary>
    public static List<INextStepOutputConfigItem>? GetChangesReportContentsConfigItems(ExportComparisonContext context)
    {
        // Only viewer contexts get the changes-report contents option; null, not an empty list,
        // means there is none.
        if (!context.IsViewer) return null;
        return new List<INextStepOutputConfigItem> { ConfigItemFactory.CreateChangesReportContentsConfig() };
    }

    /// <summary>
    /// Gets the appropriate extensions for DMS links based on viewer context.
    /// </summary>
    public static (List<ENextStepOutputExtension> left, List<ENextStepOutputExtension> right) GetDmsLinkExtensions(
        ExportComparisonContext context, 
        IOutputExporter exporter, 
        List<ENextStepOutputExtension> availableExtensions)
    {
        // Unless the exporter is email, both sides return the caller's own list instance rather
        // than a copy, so later changes to either result also change availableExtensions.
        var leftExtensions = availableExtensions;
        var rightExtensions = availableExtensions;

        // Special handling for email exporter with DMS links in viewer context
        if (exporter.Id == ExporterId.Email)
        {
            var leftDmsLink = GetDmsLink(context, isLeft: true);
            var rightDmsLink = GetDmsLink(context, isLeft: false);
            
            if (leftDmsLink != null)
            {
                // A new list is built for each side, so appending DmsLink never alters the shared
                // availableExtensions. For example, [Pdf, Docx] with only a left link gives left
                // [Pdf, Docx, DmsLink] and right [Pdf, Docx].
                var extensionsWithDmsLink = new List<ENextStepOutputExtension>(availableExtensions)
                {
                    ENextStepOutputExtension.DmsLink
                };
                leftExtensions = extensionsWithDmsLink;
            }
            
            if (rightDmsLink != null)
            {
                var extensionsWithDmsLink = new List<ENextStepOutputExtension>(availableExtensions)
                {
                    ENextStepOutputExtension.DmsLink
                };
                rightExtensions = extensionsWithDmsLink;
            }
        }
        
        return (leftExtensions, rightExtensions);
    }

    /// <summary>
    /// Types that are unavailable for this comparison stay listed, but their options are disabled
    /// and not selected by default.
    /// </summary>
    public static void DisableUnavailableOutputs(IEnumerable<INextStepOutputItem> outputs, HashSet<ExportType>? unavailableTypes)
    {
        // Options are matched by comparing each unavailable ExportType's enum name with the option
        // Id. A null set makes the comparison null, which is not true, so nothing is disabled, and
        // items that are not NextStepOutputOption are left alone.
        foreach (var option in outputs.OfType<NextStepOutputOption>()
                     .Where(o => unavailableTypes?.Any(t => t.ToString() == o.Id) == true))
        {
            option.Disabled = true;
            // Clearing DefaultSelected as well keeps a disabled option from starting out chosen.
            option.DefaultSelected = false;
        }
    }
}
