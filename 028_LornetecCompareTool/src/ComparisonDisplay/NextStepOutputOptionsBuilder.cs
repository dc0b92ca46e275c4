/*
 * Builds the menu of "next step" export choices that the frontend shows after a comparison: one
 * category per output exporter, each listing the files it can produce, their allowed extensions,
 * default names and config selects. A caller sets the builder's state through AddDisabledType and
 * ForOutput, then calls Build with the exporters. Build picks one of four category builders
 * (workbook, slides, document redline or side-by-side) from that state. Each builder gets base
 * file names from the shared PreprocessedComparisonContext, adds options according to the
 * extensions the exporter supports and the bulk-compare setting, and wraps them with
 * CreateCategory. All but the side-by-side builder pass their options through
 * ApplyExporterExtensionRules to filter extensions before that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.CompareRunner;
using Lornetec.Culture;
using Lornetec.Dms;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.CompareTool.ComparisonDisplay.EmailShare;
using Lornetec.FrontendBundle;
using Lornetec.CompareTool.HelpSection;
using Lornetec.CompareTool.Licensing;

namespace Lornetec.CompareTool.ComparisonDisplay
{
    /// <summary>
    /// Fluent builder: the configuring methods return the same instance, so calls can be chained
    /// before Build.
    /// </summary>
    public class NextStepOutputOptionsBuilder
    {
        /// <summary>
        /// Export types whose output options are shown but marked Disabled; only Contains is used
        /// on it, so adding a type twice has no extra effect.
        /// </summary>
        private readonly List<ExportType> _disabledExportTypes;
        /// <summary>
        /// Starts as Redline; only SideBySide changes which category builder Build uses, and only
        /// when neither the workbook nor the slides flag is set.
        /// </summary>
        private ComparisonOutput _outputType;
        /// <summary>
        /// Both flags start false and are set only through ForOutput; when both are true, the
        /// workbook flag wins in Build.
        /// </summary>
        private bool _isWorkbook;
        private bool _isSlides;
        /// <summary>
        /// Read by the category builders for file names, input names, redline profile defaults and
        /// Settings.BulkCompare; it is kept by reference, not copied.
        /// </summary>
        private PreprocessedComparisonContext _preprocessedComparisonContext;

        /// <summary>
        /// The context is stored as given; every instance method reads it when categories are
        /// built.
        /// </summary>
        public NextStepOutputOptionsBuilder(PreprocessedComparisonContext context)
        {
            _disabledExportTypes = new List<ExportType>();
            _outputType = ComparisonOutput.Redline;
            _preprocessedComparisonContext = context;
        }

        /// <summary>
        /// Converts an input file's extension into the frontend's extension enum so an
        /// Original/Revised option can default to the input's own format.
        /// </summary>
        private static ENextStepOutputExtension Map(FileExtension ext)
        {
            switch (ext)
            {
                case FileExtension.pdf: return ENextStepOutputExtension.pdf;
                case FileExtension.docx: return ENextStepOutputExtension.docx;
                case FileExtension.xlsx: return ENextStepOutputExtension.xlsx;
                case FileExtension.pptx: return ENextStepOutputExtension.pptx;
                // Any extension not listed above, for example an input that is neither pdf nor one
                // of the three Office formats, defaults to pdf.
                default: return ENextStepOutputExtension.pdf;
            }
        }

        /// <summary>
        /// Records an export type whose options will carry Disabled = true; the option is still
        /// listed rather than removed.
        /// </summary>
        public NextStepOutputOptionsBuilder AddDisabledType(ExportType disabledExportType)
        {
            _disabledExportTypes.Add(disabledExportType);
            return this;
        }

        /// <summary>
        /// Sets all three selectors at once, so a later call fully replaces the choice made by an
        /// earlier one.
        /// </summary>
        public NextStepOutputOptionsBuilder ForOutput(ComparisonOutput outputType, bool isWorkbook, bool isSlides)
        {
            _outputType = outputType;
            _isWorkbook = isWorkbook;
            _isSlides = isSlides;
            return this;
        }

        /// <summary>
        /// Returns a lazy Select, so the chosen builder runs for each exporter only when the result
        /// is enumerated, and again on every enumeration. Builder state changed after Build but
        /// before enumeration is still seen. Exporter order is kept as given by the ordered input.
        /// </summary>
        public IEnumerable<INextStepCategory> Build(IOrderedEnumerable<IOutputExporter> outputExporters)
        {
            // The checks run in priority order: workbook, then slides, then the output type. For
            // example, ForOutput(SideBySide, true, false) still yields Excel categories.
            if (_isWorkbook)
            {
                return outputExporters.Select(BuildExcelOutputCategory);
            }

            if (_isSlides)
            {
                return outputExporters.Select(BuildPowerpointOutputCategory);
            }

            // Every output type other than SideBySide, including the Redline default, uses the
            // document redline layout.
            if (_outputType != ComparisonOutput.SideBySide)
            {
                return outputExporters.Select(BuildDocOutputCategory);
            }

            // Reached only for SideBySide with both file-type flags false.
            return outputExporters.Select(BuildSideBySideOutputCategory);
        }

        /// <summary>
        /// Wraps a dropdown config item. The concrete selection and visibility lists are cast to
        /// their interface types. A null visibilityConditions stays null instead of becoming an
        /// empty list, so the item has no visibility rule.
        /// </summary>
        private static NextStepOutputConfigItem CreateSelectConfigItem(
            string id,
            string label,
            string defaultValue,
            ENextStepOutputGroup group,
            List<NextStepSelectionItem> selectItems,
            string infoLabel = null,
            List<NextStepVisibilityCondition> visibilityConditions = null)
        {
            return new NextStepOutputConfigItem
            {
                Id = id,
                Label = label,
                InfoLabel = infoLabel,
                DefaultValue = defaultValue,
                Group = group,
                SelectItems = selectItems.Cast<INextStepSelectionItem>().AsList(),
                VisibilityConditions = visibilityConditions == null
                    ? null
                    : visibilityConditions.Cast<INextStepVisibilityCondition>().AsList()
            };
        }

        /// <summary>
        /// Builds the page-position choices. With includeAtEnd true, the order is Beginning, End,
        /// None, because End is inserted at index 1. With false, only Beginning and None remain,
        /// which is how the cover-page select excludes the end position.
        /// </summary>
        private static List<NextStepSelectionItem> BuildPagePositionSelectItem(
            bool includeAtEnd = true)
        {
            var selectItems = new List<NextStepSelectionItem>()
            {
                new NextStepSelectionItem()
                {
                    Label = Export.NextSteps_IncludeAtStart,
                    Value = NewPagePosition.Beginning.ToFrontendString()
                },
                new NextStepSelectionItem()
                {
                    Label = Export.NextSteps_DoNotInclude,
                    Value = NewPagePosition.None.ToFrontendString()
                }
            };

            // Inserting at index 1 keeps "do not include" as the last entry in both variants.
            if (includeAtEnd)
            {
                selectItems.Insert(1, new NextStepSelectionItem()
                {
                    Label = Export.NextSteps_IncludeAtEnd,
                    Value = NewPagePosition.End.ToFrontendString()
                }
                );
            }

            return selectItems;
        }

        /// <summary>
        /// Creates one selectable output file. The availableExtensions list is stored by reference,
        /// so options built from the same list share it until ApplyExporterExtensionRules replaces
        /// it with a filtered copy.
        /// </summary>
        private static NextStepOutputOption CreateOutputOption(
            string id,
            string label,
            List<ENextStepOutputExtension> availableExtensions,
            ENextStepOutputExtension defaultExtension,
            string defaultFileName,
            ENextStepOutputGroup group,
            bool disabled = false,
            List<INextStepOutputConfigItem> configItems = null)
        {
            return new NextStepOutputOption()
            {
                Id = id,
                Label = label,
                Group = group,
                Disabled = disabled,
                AvailableFileExtensions = availableExtensions,
                DefaultExtension = defaultExtension,
                DefaultFileName = defaultFileName,
                ConfigItems = configItems
            };
        }

        /// <summary>
        /// Filters each option's extensions and drops options left with none. The surviving options
        /// are changed in place: their extension list is replaced and their default is reset when
        /// it is no longer allowed. Disabled options go through the same rules and are kept if any
        /// extension remains.
        /// </summary>
        private static List<INextStepOutputItem> ApplyExporterExtensionRules(
            List<NextStepOutputOption> options,
            ExporterId exporterId)
        {
            var result = new List<INextStepOutputItem>();
            foreach (var option in options)
            {
                // A new filtered list is built per option, so the list passed to
                // CreateOutputOption, which may be shared, is never modified here. The test is
                // done per option id and extension.
                var availableExtensions = option.AvailableFileExtensions
                    .Where(ext => SafeGuard.IsExportAccessible(option.Id, ext))
                    .ToList();

                // Print allows one extension per option: docx when it survived the filter,
                // otherwise only the first surviving one. For example, a Redline list of [docx,
                // pdf] becomes [docx], and [pdf] stays [pdf].
                if (exporterId == ExporterId.Print)
                {
                    if (availableExtensions.Contains(ENextStepOutputExtension.docx))
                    {
                        availableExtensions = new List<ENextStepOutputExtension>
                    {
                        ENextStepOutputExtension.docx
                    };
                    }
                    else
                    {
                        // Take(1) of an empty list is empty, which the check below then drops.
                        availableExtensions = availableExtensions.Take(1).ToList();
                    }
                }

                // An option whose every extension was filtered out is left out of the category
                // entirely.
                if (availableExtensions.Count <= 0)
                {
                    continue;
                }

                option.AvailableFileExtensions = availableExtensions;
                // Keeps the default valid. For example, the Excel Redline defaults to xlsx, but
                // for an exporter without xlsx support only pdf remains, so pdf becomes the
                // default.
                if (!availableExtensions.Contains(option.DefaultExtension))
                {
                    option.DefaultExtension = availableExtensions.First();
                }

                result.Add(option);
            }

            return result;
        }

        /// <summary>
        /// Assembles a category from an exporter's own properties plus the computed outputs and
        /// category-level config items. The category Id is the exporter's runtime class name, not
        /// its ExporterId.
        /// </summary>
        private static NextStepOutputCategory CreateCategory(
            IOutputExporter exporter,
            string infoLink,
            List<INextStepOutputItem> outputItems,
            List<INextStepOutputConfigItem> configItems)
        {
            // Icon comes from ToIconName, so two exporters with different classes but related ids
            // can share an icon.
            return new NextStepOutputCategory
            {
                Id = exporter.GetType().Name,
                Label = exporter.Label,
                RibbonLabel = exporter.RibbonLabel,
                Icon = ToIconName(exporter.Id),
                ActionLabel = exporter.ActionLabel,
                InfoLink = infoLink,
                IsMultipleSelect = exporter.SupportsMultiple,
                IsIntegration = exporter.IsIntegrationExporter,
                Outputs = outputItems,
                ConfigItems = configItems
            };
        }

        /// <summary>
        /// Gives the Original and Revised outputs distinct default names when both inputs have the
        /// same display name without extension.
        /// </summary>
        private static (string OriginalBaseName, string RevisedBaseName) ResolveInputBaseNames(PreprocessedComparisonContext context)
        {
            var original = context.LeftInput.DisplayFileName.WithoutExt;
            var revised = context.RightInput.DisplayFileName.WithoutExt;

            // For example, two inputs both named "Contract.docx" give "Contract - original" and
            // "Contract - modified". Names that differ only by extension also count as equal here,
            // because the extension has already been stripped.
            if (original == revised)
            {
                original += " - original";
                revised += " - modified";
            }

            return (original, revised);
        }

        /// <summary>
        /// Adds Original and Revised source-file outputs, but only for Print, Emailing and
        /// Clipboard. Any other exporter gets an empty list, so callers can AddRange the result
        /// unconditionally. Both options share the exportExtensions list passed in.
        /// </summary>
        private static List<NextStepOutputOption> BuildOriginalRevisedSourceOutputs(
            ExporterId exporterId,
            PreprocessedComparisonContext context,
            List<ENextStepOutputExtension> exportExtensions)
        {
            // The same three exporter ids are tested again in BuildExcelOutputCategory, which also
            // requires xlsx support before calling here.
            var isInputExporter =
                exporterId == ExporterId.Print ||
                exporterId == ExporterId.Emailing ||
                exporterId == ExporterId.Clipboard;

            if (!isInputExporter)
            {
                return new List<NextStepOutputOption>();
            }

            var (originalBaseName, revisedBaseName) = ResolveInputBaseNames(context);
            // The default extension follows each input's own format through Map. If that format is
            // not in exportExtensions, ApplyExporterExtensionRules later replaces the default with
            // the first allowed one; the side-by-side builder does not run those rules.
            var originalExtension = context.LeftInput.DisplayFileName.Extension;
            var revisedExtension = context.RightInput.DisplayFileName.Extension;

            return new List<NextStepOutputOption>
                {
                    CreateOutputOption(
                        id: "Original",
                        label: Export.OutputLabel_OriginalFile,
                        availableExtensions: exportExtensions,
                        defaultExtension: Map(originalExtension),
                        defaultFileName: originalBaseName,
                        group: ENextStepOutputGroup.secondary),
                    CreateOutputOption(
                        id: "Revised",
                        label: Export.OutputLabel_ModifiedFile,
                        availableExtensions: exportExtensions,
                        defaultExtension: Map(revisedExtension),
                        defaultFileName: revisedBaseName,
                        group: ENextStepOutputGroup.secondary)
                };
        }

        /// <summary>
        /// Category for spreadsheet comparisons. It offers a Redline (xlsx when supported, else
        /// pdf), a Changes Report when docx is supported outside bulk compare, and xlsx source
        /// files for Print, Emailing and Clipboard. It has no category-level config items.
        /// </summary>
        private INextStepCategory BuildExcelOutputCategory(IOutputExporter exporter)
        {
            // isSelfUpload is true here, so LocalStorage maps to its own help article rather than
            // the general help page.
            var helpArticleKey = ToHelpArticleKey(exporter.Id, true);
            var infoLink = HelpArticleProvider.Current.ContainsKey(helpArticleKey)
               ? HelpArticleProvider.Current[helpArticleKey]
               : HelpArticleProvider.Current[HelpArticleKey.HelpPage];

            // The exporter's path length limit is passed to the context so the suggested names fit
            // that destination; WithoutExt is used because the extension is chosen separately.
            var actionMaxLength = exporter.FilePathMaxCharacterLimit;
            var redlineOutputBaseName = _preprocessedComparisonContext.ResolveRedlineOutputFileName(actionMaxLength).WithoutExt;
            var changesReportOutputBaseName = _preprocessedComparisonContext.ResolveChangesReportFileName(actionMaxLength, true).WithoutExt;

            var availableExtensions = new List<ENextStepOutputExtension>()
            {
                ENextStepOutputExtension.pdf
            };

            // SupportedExtensions is matched against the enum member's name, for example "xlsx".
            // Inserting at index 0 makes xlsx the first choice ahead of pdf.
            if (exporter.SupportedExtensions.Contains(FileExtension.xlsx.ToString()))
            {
                availableExtensions.Insert(0, ENextStepOutputExtension.xlsx);
            }

            // The default is xlsx even when xlsx was not added; ApplyExporterExtensionRules then
            // falls back to pdf.
            var outputOptions = new List<NextStepOutputOption>()
            {
                {
                    CreateOutputOption(
                        id: "Redline",
                        label: Culture.Shared.Redline,
                        availableExtensions: availableExtensions,
                        defaultExtension: ENextStepOutputExtension.xlsx,
                        defaultFileName: redlineOutputBaseName,
                        group: ENextStepOutputGroup.primary,
                        disabled: _disabledExportTypes.Contains(ExportType.Redline))
                }
            };

            // The Changes Report is only offered when the exporter can take docx and the
            // comparison is not a bulk compare.
            if (exporter.SupportedExtensions.Contains(FileExtension.docx.ToString()) &&
                !_preprocessedComparisonContext.Settings.BulkCompare)
            {
                var defaultReportedChangesValue = "matching-filters";
                var changesReportFileExtensions = new List<ENextStepOutputExtension>()
                {
                    ENextStepOutputExtension.docx,
                    ENextStepOutputExtension.html
                };

                // Only emailing adds zip, placed after html here, so the list is docx, html, zip.
                if (exporter.Id == ExporterId.Emailing)
                {
                    changesReportFileExtensions.Add(ENextStepOutputExtension.zip);
                }

                var configItem = CreateSelectConfigItem(
                    id: "changes-report-contents",
                    label: Export.OutputLabel_ReportedChanges,
                    defaultValue: defaultReportedChangesValue,
                    group: ENextStepOutputGroup.primary,
                    selectItems: new List<NextStepSelectionItem>
                    {
                        new NextStepSelectionItem()
                        {
                            Label = Export.NextSteps_Config_ReportedChanges_Option_MatchingFilters,
                            Value = defaultReportedChangesValue
                        },
                        new NextStepSelectionItem()
                        {
                            Label = Export.NextSteps_Config_ReportedChanges_Option_All,
                            Value = "all"
                        }
                    });

                outputOptions.Add(
                    CreateOutputOption(
                        id: "ChangesReport",
                        label: Export.OutputLabel_ChangesReport,
                        availableExtensions: changesReportFileExtensions,
                        defaultExtension: ENextStepOutputExtension.docx,
                        defaultFileName: changesReportOutputBaseName,
                        group: ENextStepOutputGroup.primary,
                        disabled: _disabledExportTypes.Contains(ExportType.ChangesReport),
                        configItems: new List<INextStepOutputConfigItem>
                        {
                            configItem
                        })
                );
            }

            var exporterId = exporter.Id;
            // Print, Emailing and Clipboard can hand over the input files themselves, in addition
            // to the comparison outputs.
            var isInputExporter =
                exporterId == ExporterId.Print ||
                exporterId == ExporterId.Emailing ||
                exporterId == ExporterId.Clipboard;

            // Source files are offered only as xlsx, so they are skipped for an exporter that
            // cannot take xlsx.
            if (isInputExporter && exporter.SupportedExtensions.Contains(FileExtension.xlsx.ToString()))
            {
                outputOptions.AddRange(BuildOriginalRevisedSourceOutputs(
                    exporter.Id,
                    _preprocessedComparisonContext,
                    new List<ENextStepOutputExtension> { ENextStepOutputExtension.xlsx }));
            }

            // Filters extensions per option and per exporter, and drops options left with no
            // extension.
            var outputItems = ApplyExporterExtensionRules(outputOptions, exporter.Id);

            // Spreadsheet categories have an empty config list; the reported-changes select lives
            // on the Changes Report option instead.
            return CreateCategory(
                exporter: exporter,
                infoLink: infoLink,
                outputItems: outputItems,
                configItems: new List<INextStepOutputConfigItem>());
        }

        /// <summary>
        /// Category for document redlines, used for every non-side-by-side output that is neither a
        /// workbook nor slides. It offers Redline, Changed Pages and, with docx support, Tracked
        /// Changes, and outside bulk compare also a Changes Report and a Departures Table. Input
        /// source files are added for Print, Emailing and Clipboard. Unlike the other builders it
        /// has category-level page-position selects.
        /// </summary>
        private INextStepCategory BuildDocOutputCategory(IOutputExporter exporter)
        {
            // isSelfUpload is true, so an exporter id with no article of its own maps to
            // RedlineHome. If the provider lacks that key, the general help page is used.
            var helpArticleKey = ToHelpArticleKey(exporter.Id, true);
            var infoLink = HelpArticleProvider.Current.ContainsKey(helpArticleKey)
              ? HelpArticleProvider.Current[helpArticleKey]
              : HelpArticleProvider.Current[HelpArticleKey.HelpPage];

            var actionMaxLength = exporter.FilePathMaxCharacterLimit;
            var redlineOutputBaseName = _preprocessedComparisonContext.ResolveRedlineOutputFileName(actionMaxLength).WithoutExt;
            var changedPagesOutputBaseName = _preprocessedComparisonContext.ResolveChangedPagesOutputFileName(actionMaxLength, false).WithoutExt;
            var changesReportOutputBaseName = _preprocessedComparisonContext.ResolveChangesReportFileName(actionMaxLength, true).WithoutExt;
            var departuresTableOutputBaseName = _preprocessedComparisonContext.ResolveDeparturesTableFileName(actionMaxLength, true).WithoutExt;
            var trackedChangesOutputBaseName = _preprocessedComparisonContext.ResolveTrackChangesOutputFileName(actionMaxLength).WithoutExt;

            // Redline defaults to docx and lists it first when the exporter supports docx;
            // otherwise only pdf is offered.
            var availableExtensions = new List<ENextStepOutputExtension>
                {
                    ENextStepOutputExtension.pdf
                };

            var defaultRedlineExtension = ENextStepOutputExtension.pdf;

            if (exporter.SupportedExtensions.Contains(FileExtension.docx.ToString()))
            {
                availableExtensions.Insert(0, ENextStepOutputExtension.docx);
                defaultRedlineExtension = ENextStepOutputExtension.docx;
            }

            // The summary-page default comes from the redline profile, and its choices include the
            // end position.
            var configItems = new List<NextStepOutputConfigItem>()
            {
                {
                    CreateSelectConfigItem(
                        id: "summary-page-position",
                        label: Export.OutputLabel_SummaryPage,
                        defaultValue: _preprocessedComparisonContext.RedlineProfile.DefaultSummaryPagePosition.ToFrontendString(),
                        group: ENextStepOutputGroup.primary,
                        selectItems: BuildPagePositionSelectItem(),
                        infoLabel: Export.NextSteps_Config_SummaryPage_Info)
                }
            };

            // Bulk compares get no changes-report settings, which matches the omission of the
            // report outputs below.
            if (!_preprocessedComparisonContext.Settings.BulkCompare)
            {
                var defaultReportedChangesValue = "matching-filters";
                // This select is shown only while "changes-report-position" is not "none". Its id
                // matches the select on the report options, and it is added after the position
                // select it depends on.
                var changesReportAndDepartureConfigItem = CreateSelectConfigItem(
                    id: "changes-report-contents",
                    label: Export.OutputLabel_ReportedChanges,
                    defaultValue: defaultReportedChangesValue,
                    group: ENextStepOutputGroup.primary,
                    selectItems: new List<NextStepSelectionItem>
                    {
                        new NextStepSelectionItem()
                        {
                            Label = Export.NextSteps_Config_ReportedChanges_Option_MatchingFilters,
                            Value = defaultReportedChangesValue
                        },
                        new NextStepSelectionItem()
                        {
                            Label = Export.NextSteps_Config_ReportedChanges_Option_All,
                            Value = "all"
                        }
                    },
                    infoLabel: null,
                    visibilityConditions: new List<NextStepVisibilityCondition>()
                    {
                        new NextStepVisibilityCondition
                        {
                            // The value "none" must equal NewPagePosition.None.ToFrontendString()
                            // for the condition to work, since that is the value the position
                            // select emits and its default here.
                            ItemId = "changes-report-position",
                            ItemValue = "none",
                            Kind = ENextStepVisibilityConditionKind.notEquals
                        }
                    });

                // Defaults to "none", so the report is not embedded and the dependent contents
                // select starts hidden.
                configItems.Add(
                    CreateSelectConfigItem(
                        id: "changes-report-position",
                        label: Export.OutputLabel_ChangesReport,
                        defaultValue: "none",
                        group: ENextStepOutputGroup.primary,
                        selectItems: BuildPagePositionSelectItem()));

                configItems.Add(changesReportAndDepartureConfigItem);
            }

            // Redline and Changed Pages are always present before filtering. Changed Pages is pdf
            // only, whatever the exporter supports.
            var outputOptions = new List<NextStepOutputOption>()
            {
                {
                    CreateOutputOption(
                        id: "Redline",
                        label: Culture.Shared.Redline,
                        availableExtensions: availableExtensions,
                        defaultExtension: defaultRedlineExtension,
                        defaultFileName: redlineOutputBaseName,
                        group: ENextStepOutputGroup.primary,
                        disabled: _disabledExportTypes.Contains(ExportType.Redline))
                },
                {
                    CreateOutputOption(
                        id: "ChangedPages",
                        label: Export.OutputLabel_ChangedPagesOnly,
                        availableExtensions: new List<ENextStepOutputExtension>
                        {
                            ENextStepOutputExtension.pdf
                        },
                        defaultExtension: ENextStepOutputExtension.pdf,
                        defaultFileName: changedPagesOutputBaseName,
                        group: ENextStepOutputGroup.primary,
                        disabled: _disabledExportTypes.Contains(ExportType.ChangedPages))
                }
            };

            // The remaining document outputs are all docx based, so none of them is offered to an
            // exporter without docx support.
            if (exporter.SupportedExtensions.Contains(FileExtension.docx.ToString()))
            {
                // Tracked Changes gets no disabled argument, so it is never disabled by
                // AddDisabledType.
                outputOptions.Add(
                   CreateOutputOption(
                       id: "TrackChanges",
                       label: Export.OutputLabel_TrackedChanges,
                       availableExtensions: new List<ENextStepOutputExtension>
                       {
                           ENextStepOutputExtension.docx
                       },
                       defaultExtension: ENextStepOutputExtension.docx,
                       defaultFileName: trackedChangesOutputBaseName,
                       group: ENextStepOutputGroup.primary)
                );

                // The nested bulk-compare check keeps standalone report files out of bulk
                // compares, as the embedded report selects are above.
                if (!_preprocessedComparisonContext.Settings.BulkCompare)
                {
                    var changesReportFileExtensions = new List<ENextStepOutputExtension>()
                    {
                        ENextStepOutputExtension.docx
                    };

                    // Zip is added before Concat below, so for emailing the Changes Report order
                    // is docx, zip, html, while the Departures Table gets docx and zip only.
                    if (exporter.Id == ExporterId.Emailing)
                    {
                        changesReportFileExtensions.Add(ENextStepOutputExtension.zip);
                    }

                    var reportedChangesConfigItem = CreateSelectConfigItem(
                        id: "changes-report-contents",
                        label: Export.OutputLabel_ReportedChanges,
                        defaultValue: "matching-filters",
                        group: ENextStepOutputGroup.primary,
                        selectItems: new List<NextStepSelectionItem>
                        {
                            new NextStepSelectionItem()
                            {
                                Label = Export.NextSteps_Config_ReportedChanges_Option_MatchingFilters,
                                Value = "matching-filters"
                            },
                            new NextStepSelectionItem()
                            {
                                Label = Export.NextSteps_Config_ReportedChanges_Option_All,
                                Value = "all"
                            }
                        });

                    // Concat builds a new list, so html is added only to the Changes Report, not
                    // to the list the Departures Table shares.
                    outputOptions.Add(
                        CreateOutputOption(
                            id: "ChangesReport",
                            label: Export.OutputLabel_ChangesReport,
                            availableExtensions: changesReportFileExtensions.Concat(new[] { ENextStepOutputExtension.html }).ToList(),
                            defaultExtension: ENextStepOutputExtension.docx,
                            defaultFileName: changesReportOutputBaseName,
                            group: ENextStepOutputGroup.primary,
                            disabled: _disabledExportTypes.Contains(ExportType.ChangesReport),
                            configItems: new List<INextStepOutputConfigItem>
                            {
                                reportedChangesConfigItem
                            }
                        ));

                    // The Departures Table reuses the same reported-changes config item instance
                    // as the Changes Report, so both options reference one object.
                    outputOptions.Add(
                        CreateOutputOption(
                            id: "DeparturesTable",
                            label: Export.OutputLabel_DeparturesTable,
                            availableExtensions: changesReportFileExtensions,
                            defaultExtension: ENextStepOutputExtension.docx,
                            defaultFileName: departuresTableOutputBaseName,
                            group: ENextStepOutputGroup.primary,
                            disabled: _disabledExportTypes.Contains(ExportType.DeparturesTable),
                            configItems: new List<INextStepOutputConfigItem>
                            {
                                reportedChangesConfigItem
                            }
                        ));
                }
            }

            // Documents allow source files as pdf or docx; the default follows each input's
            // extension and is reset by the rules below if it is not allowed.
            outputOptions.AddRange(BuildOriginalRevisedSourceOutputs(
                exporter.Id,
                _preprocessedComparisonContext,
                new List<ENextStepOutputExtension>
                {
                    ENextStepOutputExtension.pdf,
                    ENextStepOutputExtension.docx
                }));

            // For Print this narrows each option to one extension, preferring docx.
            var outputItems = ApplyExporterExtensionRules(outputOptions, exporter.Id);

            // The concrete config list is converted to the interface type the category expects.
            return CreateCategory(
                exporter: exporter,
                infoLink: infoLink,
                outputItems: outputItems,
                configItems: configItems.AsList<INextStepOutputConfigItem>());
        }

        /// <summary>
        /// Category for slide comparisons. It mirrors the spreadsheet builder: a Redline in pptx
        /// (when supported) or pdf, a Changes Report with docx support outside bulk compare, pptx
        /// source files for input exporters, and no category config items.
        /// </summary>
        private INextStepCategory BuildPowerpointOutputCategory(IOutputExporter exporter)
        {
            var helpArticleKey = ToHelpArticleKey(exporter.Id, true);
            var infoLink = HelpArticleProvider.Current.ContainsKey(helpArticleKey)
              ? HelpArticleProvider.Current[helpArticleKey]
              : HelpArticleProvider.Current[HelpArticleKey.HelpPage];

            var actionMaxLength = exporter.FilePathMaxCharacterLimit;
            var redlineOutputBaseName = _preprocessedComparisonContext.ResolveRedlineOutputFileName(actionMaxLength).WithoutExt;
            var changesReportOutputBaseName = _preprocessedComparisonContext.ResolveChangesReportFileName(actionMaxLength, true).WithoutExt;

            var availableExtensions = new List<ENextStepOutputExtension>
                {
                    ENextStepOutputExtension.pdf
                };

            var defaultRedlineExtension = ENextStepOutputExtension.pdf;

            // Supported pptx goes first and becomes the Redline default; otherwise pdf is the only
            // and default choice.
            if (exporter.SupportedExtensions.Contains(FileExtension.pptx.ToString()))
            {
                availableExtensions.Insert(0, ENextStepOutputExtension.pptx);
                defaultRedlineExtension = ENextStepOutputExtension.pptx;
            }

            var outputOptions = new List<NextStepOutputOption>()
            {
                {
                    CreateOutputOption(
                        id: "Redline",
                        label: Culture.Shared.Redline,
                        availableExtensions: availableExtensions,
                        defaultExtension: defaultRedlineExtension,
                        defaultFileName: redlineOutputBaseName,
                        group: ENextStepOutputGroup.primary,
                        disabled: _disabledExportTypes.Contains(ExportType.Redline))
                }
            };

            // Same gate as the spreadsheet builder: docx support and no bulk compare.
            if (exporter.SupportedExtensions.Contains(FileExtension.docx.ToString()) &&
                !_preprocessedComparisonContext.Settings.BulkCompare)
            {
                var changesReportFileExtensions = new List<ENextStepOutputExtension>
                {
                    ENextStepOutputExtension.docx,
                };

                if (exporter.Id == ExporterId.Emailing)
                {
                    changesReportFileExtensions.Add(ENextStepOutputExtension.zip);
                }

                var defaultReportedChangesValue = "matching-filters";
                var configItem = CreateSelectConfigItem(
                    id: "changes-report-contents",
                    label: Export.OutputLabel_ReportedChanges,
                    defaultValue: defaultReportedChangesValue,
                    group: ENextStepOutputGroup.primary,
                    selectItems: new List<NextStepSelectionItem>
                    {
                        new NextStepSelectionItem()
                        {
                            Label = Export.NextSteps_Config_ReportedChanges_Option_MatchingFilters,
                            Value = defaultReportedChangesValue
                        },
                        new NextStepSelectionItem()
                        {
                            Label = Export.NextSteps_Config_ReportedChanges_Option_All,
                            Value = "all"
                        }
                    });

                outputOptions.Add(
                    CreateOutputOption(
                        id: "ChangesReport",
                        label: Export.OutputLabel_ChangesReport,
                        availableExtensions: changesReportFileExtensions.Concat(new[] { ENextStepOutputExtension.html }).ToList(),
                        defaultExtension: ENextStepOutputExtension.docx,
                        defaultFileName: changesReportOutputBaseName,
                        group: ENextStepOutputGroup.primary,
                        disabled: _disabledExportTypes.Contains(ExportType.ChangesReport),
                        configItems: new List<INextStepOutputConfigItem>
                        {
                            configItem
                        })
                );
            }

            // Source files are offered only as pptx. An exporter without pptx support loses them
            // through the SafeGuard check only if IsExportAccessible rejects them.
            outputOptions.AddRange(BuildOriginalRevisedSourceOutputs(
                exporter.Id,
                _preprocessedComparisonContext,
                new List<ENextStepOutputExtension>
                {
                    ENextStepOutputExtension.pptx,
                }));

            var outputItems = ApplyExporterExtensionRules(outputOptions, exporter.Id);

            // Like spreadsheets, slides carry their config on the Changes Report option rather
            // than on the category.
            return CreateCategory(
                exporter: exporter,
                infoLink: infoLink,
                outputItems: outputItems,
                configItems: new List<INextStepOutputConfigItem>());
        }

        /// <summary>
        /// Category for side-by-side output. It offers four pdf outputs, an optional Changes Report
        /// and the source files, plus a cover-page select. Its options are cast straight into the
        /// category without ApplyExporterExtensionRules, so no SafeGuard filtering, Print narrowing
        /// or default reset is applied.
        /// </summary>
        private INextStepCategory BuildSideBySideOutputCategory(IOutputExporter exporter)
        {
            // isSelfUpload is false here, so LocalStorage and any unlisted exporter map to the
            // general help page.
            var helpArticleKey = ToHelpArticleKey(exporter.Id, false);
            var infoLink = HelpArticleProvider.Current.ContainsKey(helpArticleKey)
                         ? HelpArticleProvider.Current[helpArticleKey]
                         : HelpArticleProvider.Current[HelpArticleKey.HelpPage];

            // Resolved once; both side-by-side outputs below use its name without extension.
            var sideBySideFileName = _preprocessedComparisonContext.ResolveSbsOutputFileName(exporter.FilePathMaxCharacterLimit);
            var changesReportFileName = _preprocessedComparisonContext.ResolveChangesReportFileName(exporter.FilePathMaxCharacterLimit, true).WithoutExt;

            var sbsFileExtensions = new List<ENextStepOutputExtension>
                {
                    ENextStepOutputExtension.pdf
                };

            // The four options share one pdf-only list. The highlighted originals take the raw
            // input names, not the deduplicated ones from ResolveInputBaseNames, and are never
            // disabled.
            var outputs = new List<NextStepOutputOption>()
            {
                CreateOutputOption(
                    id: "SideBySide",
                    label: Export.OutputLabel_SideBySide,
                    availableExtensions: sbsFileExtensions,
                    defaultExtension: ENextStepOutputExtension.pdf,
                    defaultFileName: sideBySideFileName.WithoutExt,
                    group: ENextStepOutputGroup.primary,
                    disabled: _disabledExportTypes.Contains(ExportType.SideBySide)),
                CreateOutputOption(
                    id: "SideBySideSingleDocument",
                    label: Export.OutputLabel_SingleDocument,
                    availableExtensions: sbsFileExtensions,
                    defaultExtension: ENextStepOutputExtension.pdf,
                    defaultFileName: sideBySideFileName.WithoutExt,
                    group: ENextStepOutputGroup.primary,
                    disabled: _disabledExportTypes.Contains(ExportType.SideBySideSingleDocument)),
                CreateOutputOption(
                    id: "OriginalWithHighlights",
                    label: Export.OutputLabel_OriginalWithHighlights,
                    availableExtensions: sbsFileExtensions,
                    defaultExtension: ENextStepOutputExtension.pdf,
                    defaultFileName: _preprocessedComparisonContext.LeftInput.DisplayFileName.WithoutExt,
                    group: ENextStepOutputGroup.primary,
                    disabled: false),
                CreateOutputOption(
                    id: "RevisedWithHighlights",
                    label: Export.OutputLabel_ModifiedWithHighlights,
                    availableExtensions: sbsFileExtensions,
                    defaultExtension: ENextStepOutputExtension.pdf,
                    defaultFileName: _preprocessedComparisonContext.RightInput.DisplayFileName.WithoutExt,
                    group: ENextStepOutputGroup.primary,
                    disabled: false)
            };

            // The contents select is built whenever docx is supported, but it is only attached
            // when the comparison is not a bulk compare.
            if (exporter.SupportedExtensions.Contains(FileExtension.docx.ToString()))
            {
                var reportedChangesConfigItem = CreateSelectConfigItem(
                    id: "changes-report-contents",
                    label: Export.OutputLabel_ReportedChanges,
                    defaultValue: "matching-filters",
                    group: ENextStepOutputGroup.primary,
                    selectItems: new List<NextStepSelectionItem>
                    {
                        new NextStepSelectionItem()
                        {
                            Label = Export.NextSteps_Config_ReportedChanges_Option_MatchingFilters,
                            Value = "matching-filters"
                        },
                        new NextStepSelectionItem()
                        {
                            Label = Export.NextSteps_Config_ReportedChanges_Option_All,
                            Value = "all"
                        }
                    });

                // Here html is listed before docx, but docx stays the default. Since no extension
                // rules run, email gets no zip choice.
                if (!_preprocessedComparisonContext.Settings.BulkCompare)
                {
                    outputs.Add(
                        CreateOutputOption(
                            id: "ChangesReport",
                            label: Export.OutputLabel_ChangesReport,
                            availableExtensions: new List<ENextStepOutputExtension>() { ENextStepOutputExtension.html, ENextStepOutputExtension.docx },
                            defaultExtension: ENextStepOutputExtension.docx,
                            defaultFileName: changesReportFileName,
                            group: ENextStepOutputGroup.primary,
                            disabled: _disabledExportTypes.Contains(ExportType.ChangesReport),
                            configItems: new List<INextStepOutputConfigItem>
                            {
                                reportedChangesConfigItem
                            }));
                }
            }

            // The default extension comes from Map on each input; with no later reset, an input
            // mapped to pptx or xlsx keeps that default outside the pdf/docx list.
            outputs.AddRange(BuildOriginalRevisedSourceOutputs(
                exporter.Id,
                _preprocessedComparisonContext,
                new List<ENextStepOutputExtension>
                {
                    ENextStepOutputExtension.pdf,
                    ENextStepOutputExtension.docx
                }));

            // The cover-page select omits the End position, so its choices are Beginning and None;
            // the default comes from the redline profile.
            var coverPageConfigItem = CreateSelectConfigItem(
                id: "cover-page-position",
                label: Export.NextSteps_Config_CoverPage,
                defaultValue: _preprocessedComparisonContext.RedlineProfile.DefaultCoverPagePosition.ToFrontendString(),
                group: ENextStepOutputGroup.primary,
                selectItems: BuildPagePositionSelectItem(false),
                infoLabel: Export.NextSteps_Config_CoverPage_Info);

            // Only the cover-page select is attached at category level for side-by-side.
            var configItems = new List<INextStepOutputConfigItem>() { coverPageConfigItem };

            // Outputs are cast to the item interface directly because no filtering step produced
            // them.
            return CreateCategory(
                exporter: exporter,
                infoLink: infoLink,
                outputItems: outputs.Cast<INextStepOutputItem>().AsList(),
                configItems: configItems);
        }

        /// <summary>
        /// Picks the help article for an exporter. isSelfUpload matters only for LocalStorage and
        /// unlisted ids, where true gives a specific article and false the general help page.
        /// </summary>
        private static HelpArticleKey ToHelpArticleKey(ExporterId self, bool isSelfUpload = false)
        {
            switch (self)
            {
                case ExporterId.Print:
                    return HelpArticleKey.StreamlinePanelPrintOption;
                case ExporterId.LocalStorage:
                    // For example, LocalStorage maps to the open-output article from the redline
                    // builders but to HelpPage from the side-by-side builder.
                    return isSelfUpload ? HelpArticleKey.StreamlinePanelRedlineOpenOutput : HelpArticleKey.HelpPage;
                case ExporterId.MsOfficePowershell:
                case ExporterId.MsOfficeVbscript:
                    return HelpArticleKey.StreamlinePanelSaveOption;
                case ExporterId.MacroworksDmsServer:
                case ExporterId.MacroworksDmsWeb:
                    return HelpArticleKey.StreamlinePanelSaveImanageOption;
                case ExporterId.Netdocuments:
                case ExporterId.NetDocumentsBatchDownload:
                case ExporterId.NetDocumentsVersionActions:
                case ExporterId.NetDocumentsXprimanage:
                    return HelpArticleKey.StreamlinePanelSaveNetDocumentsOption;
                case ExporterId.Emailing:
                    return HelpArticleKey.EmailingComparisonOutputs;
                case ExporterId.Clipboard:
                    return HelpArticleKey.StreamlinePanelCopyToClipboardOption;
                case ExporterId.Sharepoint:
                    return HelpArticleKey.StreamlinePanelSaveSharePointOption;
                case ExporterId.Renvobex:
                    return HelpArticleKey.StreamlinePanelSaveRenvobexOption;
                case ExporterId.Worldox:
                    return HelpArticleKey.StreamlinePanelSaveWorldoxOption;
                // Covers every exporter id not named above.
                default:
                    return isSelfUpload ? HelpArticleKey.RedlineHome : HelpArticleKey.HelpPage;
            }
        }

        /// <summary>
        /// Groups exporter ids into a few frontend icons: the document management and storage
        /// integrations share the dms icon, and any id not listed gets noIcon.
        /// </summary>
        public static ENextStepCategoryIcon ToIconName(ExporterId target)
        {
            switch (target)
            {
                case ExporterId.Print:
                    return ENextStepCategoryIcon.print;

                case ExporterId.LocalStorage:
                case ExporterId.MsOfficePowershell:
                    return ENextStepCategoryIcon.save;

                case ExporterId.MacroworksDmsServer:
                case ExporterId.MacroworksDmsWeb:
                case ExporterId.Netdocuments:
                case ExporterId.NetDocumentsBatchDownload:
                case ExporterId.NetDocumentsVersionActions:
                case ExporterId.NetDocumentsXprimanage:
                case ExporterId.Sharepoint:
                case ExporterId.Renvobex:
                case ExporterId.Worldox:
                    return ENextStepCategoryIcon.dms;

                case ExporterId.Clipboard:
                    return ENextStepCategoryIcon.copy;

                case ExporterId.Emailing:
                    return ENextStepCategoryIcon.email;

                // An id missing from the cases above shows no icon rather than causing an error.
                default:
                    return ENextStepCategoryIcon.noIcon;
            }
        }
    }
}
