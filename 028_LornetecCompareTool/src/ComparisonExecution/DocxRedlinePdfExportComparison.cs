/*
 * Produces a redline PDF from a DOCX comparison, optionally with a changed-pages extract and a
 * departures table. PerformCompare runs the revision task, redlines the revised DOCX, and then,
 * when needed, builds a change list from the redline base file. The change list's paths feed both
 * the PDF step and the departures table, and its page indices drive the PDF page filtering. Which
 * optional steps run depends on the file types listed in the settings descriptor.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Lornetec.CompareRunner.Messages;
using JetBrains.Annotations;
using Lornetec.CompareTool.ComparisonExecution.Tasks;
using Lornetec.CompareTool.ComparisonProgress;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.CompareTool.SettingsUi.QuickCompareSettings;
using Lornetec.Docx.Common.Settings;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.ComparisonExecution
{
    public sealed class DocxRedlinePdfExportComparison : ComparisonBase<DocxRedlineComparisonResult>
    {
        private readonly PreprocessedComparisonContext _context;
        private readonly CancellationToken _cancellationToken;

        private readonly DocxRevisionTask _revisionTask;
        private readonly DocxRedlineTask _redlineTask;
        private readonly DocxRedlinePdfTask _redlinePdfTask;
        private readonly DocxChangeListTask _changeListTask;
        private readonly DocxRedlinePdfFilterPagesTask _changedPagedTask;

        private readonly DocxRedlineDeparturesTableTask _departuresTableTask;

        public DocxRedlinePdfExportComparison([NotNull, ItemNotNull] PreprocessedComparisonContext context, CancellationToken cancellationToken, DocxRevisionTask.Factory revisionTaskFactory, DocxRedlineTask.Factory redlineTaskFactory, DocxRedlinePdfTask.Factory redlinePdfTaskFactory, DocxChangeListTask.Factory changeListTaskFactory, DocxRedlinePdfFilterPagesTask.Factory changedPagedTaskFactory, DocxRedlineDeparturesTableTask.Factory departuresTableTaskFactory) : base(context)
        {
            _context = context;
            _cancellationToken = cancellationToken;
            _revisionTask = revisionTaskFactory.Invoke(context, cancellationToken);
            _redlineTask = redlineTaskFactory.Invoke(context, cancellationToken);
            _redlinePdfTask = redlinePdfTaskFactory.Invoke(context, cancellationToken);
            _changeListTask = changeListTaskFactory.Invoke(context, cancellationToken);
            _changedPagedTask = changedPagedTaskFactory.Invoke(context, cancellationToken);
            _departuresTableTask = departuresTableTaskFactory.Invoke(context, cancellationToken);
        }

        protected override async Task<DocxRedlineComparisonResult> PerformCompare()
        {
            NotifyStart(_revisionTask);
            DocxCompareResponse revisionResponse = await _revisionTask.Run().ConfigureAwait(false);

            var docxFile = revisionResponse.RevisionDocxFilePath.AssertNotNull();

            _cancellationToken.ThrowIfCancellationRequested();

            // The redline step gets the variant of the profile's markup scheme returned by
            // WithoutRevisionLines rather than the scheme itself.
            var mailMergeSettings = _context.RedlineProfile.RedlineMarkupScheme.WithoutRevisionLines();
            NotifyStart(_redlineTask);
            var redlineResponse = await _redlineTask.Run(docxFile, mailMergeSettings).ConfigureAwait(false);

            var baseFile = redlineResponse.RedlineBaseFilePath.AssertNotNull();
            var redlineFile = redlineResponse.RedlineFilePath.AssertNotNull();

            // These stay null unless the change-list branch below runs, and are then passed on as
            // null.
            FilePath? changedPagesPath = null;
            FilePath? changeListPath = null;
            IReadOnlyList<int>? changedPageIndices = null;

            // The change list runs when the revised-line mark differs from its default, or when
            // either optional output is requested; for example, a default mark with only
            // DeparturesTable requested still runs it, because the table needs its paths.
            if ((_context.RedlineProfile.RedlineMarkupScheme.RevisedLine.Mark) != default
                || ChangeListRequired || DeparturesTableRequired)
            {
                //Change list of file
                var changeListResponse =
                    await _changeListTask.Run(baseFile).ConfigureAwait(false);
                changedPagesPath = changeListResponse.ChangeListPath;
                changeListPath = changeListResponse.ClausesPath;
                changedPageIndices = changeListResponse.ChangedPageIndices;
            }

            // Runs in every case; changedPagesPath is null here when the change list was skipped.
            NotifyStart(_redlinePdfTask);
            var redlinePdfResponse =
                await _redlinePdfTask.Run(redlineFile, changedPagesPath).ConfigureAwait(false);

            FilterPdfPagesResponse? changedPagesResponse = null;

            // For example, indices [2, 5] send the PDF path and those indices to the filter task,
            // while a null or empty list, or no ChangedPages request, leaves changedPagesResponse
            // null.
            if (ChangeListRequired && changedPageIndices?.Count > 0)
            {
                changedPagesResponse 
                    = await _changedPagedTask.Run(redlinePdfResponse.RedlinePdfFilePath.AssertNotNull(), changedPageIndices);
            }

            RedlineDeparturesTableResponse? departuresTableResponse = null;
            if (DeparturesTableRequired)
            {
                // DeparturesTableRequired also forces the change-list branch above, so both paths
                // come from its response.
                departuresTableResponse = await _departuresTableTask.Run(changedPagesPath.AssertNotNull(), changeListPath.AssertNotNull());
            }

            // Only the revision, redline, PDF, filtered-pages and departures-table slots are
            // filled; the remaining slots are passed as null.
            return new DocxRedlineComparisonResult(_context, revisionResponse, null, null, _redlineTask.ToTask(), _redlinePdfTask.ToTask(), null, changedPagesResponse, departuresTableResponse, null);
        }

        /// <summary>
        /// False when the settings have no descriptor, so a missing descriptor turns the
        /// changed-pages output off; DeparturesTableRequired follows the same rule.
        /// </summary>
        private bool ChangeListRequired 
            => _context.Settings.Descriptor?.Files.Contains(CompareFileType.ChangedPages) ?? false;
            
        private bool DeparturesTableRequired
            => _context.Settings.Descriptor?.Files.Contains(CompareFileType.DeparturesTable) ?? false;
        
        /// <summary>
        /// Takes only the per-comparison context and token, while the six task factories arrive
        /// through the constructor.
        /// </summary>
        public delegate DocxRedlinePdfExportComparison Factory(PreprocessedComparisonContext context, CancellationToken cancellationToken);
    }
}
