using Lornetec.Culture;
using ElraVan.WebHost;

namespace Lornetec.CompareTool.Exporters.Configuration
{
    /// <summary>
    ///     Factory for creating reusable configuration items.
    ///     Provides a set of pre-defined configuration items that can be reused across different export types.
    /// </summary>
    public static class ConfigItemFactory
    {
        /// <summary>
        ///     Create a standard summary page position configuration item.
        /// </summary>
        public static INextStepOutputConfigItem CreateSummaryPagePositionConfig(string defaultPosition)
        {
            // Summary page offers start, end and none; the caller's default should be one of those
            // values.
            return CreateOutputConfigItem(
                "summary-page-position",
                Export.OutputLabel_SummaryPage,
                defaultPosition,
                ENextStepOutputGroup.Output,
                CreatePositionSelectionItems(true));
        }

        /// <summary>
        ///     Create a standard cover page position configuration item.
        /// </summary>
        public static INextStepOutputConfigItem CreateCoverPagePositionConfig(string defaultPosition)
        {
            // Cover page gets no "end" option, so a default of "end" would match no selectable
            // item.
            return CreateOutputConfigItem(
                "cover-page-position",
                Export.NextSteps_Config_CoverPage,
                defaultPosition,
                ENextStepOutputGroup.Output,
                CreatePositionSelectionItems(false));
        }

        /// <summary>
        ///     Create a standard changes report position configuration item.
        /// </summary>
        public static INextStepOutputConfigItem CreateChangesReportPositionConfig()
        {
            // Default "none" means the changes report is left out unless the user picks a
            // position.
            return CreateOutputConfigItem(
                "changes-report-position",
                Export.OutputLabel_ChangesReport,
                "none",
                ENextStepOutputGroup.Output,
                CreatePositionSelectionItems(true));
        }

        /// <summary>
        ///     Create a standard changes report contents configuration item.
        /// </summary>
        public static INextStepOutputConfigItem CreateChangesReportContentsConfig()
        {
            // The default must match one of the two item values below, "matching-filters" or
            // "all".
            return CreateOutputConfigItem(
                "changes-report-contents",
                Export.OutputLabel_ReportedChanges,
                "matching-filters",
                ENextStepOutputGroup.Output,
                new List<INextStepSelectionItem>
                {
                    new NextStepSelectionItem { Label = Export.NextSteps_Config_ReportedChanges_Option_MatchingFilters, Value = "matching-filters" },
                    new NextStepSelectionItem { Label = Export.NextSteps_Config_ReportedChanges_Option_All, Value = "all" }
                });
        }

        /// <summary>
        ///     Create a standard changed pages first page configuration item.
        /// </summary>
        public static INextStepOutputConfigItem CreateChangedPagesFirstPageConfig(bool defaultIncludeFirstPage)
        {
            // The flag picks between the two item values, so the default always matches an option.
            return CreateOutputConfigItem(
                "changed-pages-first-page",
                Export.NextSteps_Config_FirstPage,
                defaultIncludeFirstPage ? "include" : "none",
                ENextStepOutputGroup.Output,
                new List<INextStepSelectionItem>
                {
                    new NextStepSelectionItem { Label = Export.NextSteps_Config_FirstPage_Option_Include, Value = "include" },
                    new NextStepSelectionItem { Label = Export.NextSteps_DoNotInclude, Value = "none" }
                });
        }

        /// <summary>
        ///     Create a standard clipboard copy mode configuration item.
        /// </summary>
        public static INextStepOutputConfigItem CreateClipboardCopyModeConfig()
        {
            var item = CreateOutputConfigItem(
                "clipboard-copy-mode",
                Export.NextSteps_Config_CopyAs,
                "file",
                ENextStepOutputGroup.Output,
                new List<INextStepSelectionItem>
                {
                    new NextStepSelectionItem { Label = Export.NextSteps_Config_CopyAs_Option_File, Value = "file" },
                    new NextStepSelectionItem { Label = Export.NextSteps_Config_CopyAs_Option_Text, Value = "text" }
                });
            // Set after construction because the shared builder does not take visibility
            // conditions; the item shows only when the feature flag condition allows.
            item.VisibilityConditions = new List<INextStepVisibilityCondition>
            {
                new NextStepVisibilityCondition { Kind = ENextStepVisibilityConditionKind.FeatureFlag }
            };
            return item;
        }

        /// <summary>
        ///     Create a standard output configuration item using NextStepOutputConfigItem.
        ///     Factory method for creating configuration items with common patterns.
        /// </summary>
        private static NextStepOutputConfigItem CreateOutputConfigItem(
            string id,
            string label,
            string defaultValue,
            ENextStepOutputGroup group,
            List<INextStepSelectionItem> selectItems,
            string? infoLabel = null)
        {
            // The same list instance is stored, so each config item needs its own list; the
            // factories above build a new one on each call.
            return new NextStepOutputConfigItem
            {
                Id = id,
                Label = label,
                InfoLabel = infoLabel,
                DefaultValue = defaultValue,
                Group = group,
                SelectItems = selectItems
            };
        }

        /// <summary>
        ///     Create standard position selection items (Beginning, End, Do not include).
        /// </summary>
        private static List<INextStepSelectionItem> CreatePositionSelectionItems(bool includeEnd = true)
        {
            // Options are always ordered start, optional end, then none; the values "start", "end"
            // and "none" are what defaults and stored choices must use.
            var items = new List<INextStepSelectionItem>
            {
                new NextStepSelectionItem { Label = Export.NextSteps_IncludeAtStart, Value = "start" }
            };

            if (includeEnd)
            {
                items.Add(new NextStepSelectionItem { Label = Export.NextSteps_IncludeAtEnd, Value = "end" });
            }

            items.Add(new NextStepSelectionItem { Label = Export.NextSteps_DoNotInclude, Value = "none" });

            return items;
        }
    }
}
