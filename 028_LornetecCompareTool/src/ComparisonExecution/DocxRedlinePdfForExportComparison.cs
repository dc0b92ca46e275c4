/*
 * Runs a DOCX comparison that ends in a redline PDF for export, with a fixed order of stages. A
 * revision document is produced first and turned into redline DOCX files. A change list is built
 * only when needed, and then the redline is rendered to PDF. A filtered changed-pages output and a
 * departures table follow only when the settings descriptor asks for them. Every stage task is
 * built once in the constructor from injected factories that share one context and cancellation
 * token. PerformCompare awaits the stages one after another because each stage consumes file paths
 * from an earlier response.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareTool.ComparisonExecution.Tasks;
using Lornetec.CompareTool.ComparisonProgress.MultipleComparisonProgress;
using Lornetec.CompareTool.SettingsUi.QuickCompareSettings;
using Lornetec.CompareRunner.Messages;
using Lornetec.Docx.Common.Settings;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.ComparisonExecution
{
   public sealed class DocxRedlinePdfForExportComparison : 
      ComparisonBase<RedlineComparisonResult>
   {
      private readonly PreprocessedComparisonContext context;
      private readonly CancellationToken cancellationToken;
      private readonly DocxRevisionTask revisionTask;
      private readonly DocxRedlineTask redlineTask;
      private readonly DocxRedlinePdfTask redlinePdfTask;
      private readonly DocxChangeListTask changeListTask;
      private readonly DocxRedlinePdfFilterPagesTask changedPagedTask;
      private readonly DocxRedlineDeparturesTableTask departuresTableTask;

      /// <summary>
      /// The Factory delegate takes only the context and token, so the task factories in the
      /// constructor must be supplied by whatever binds this delegate.
      /// </summary>
      public delegate DocxRedlinePdfForExportComparison Factory( 
         PreprocessedComparisonContext context, 
         CancellationToken cancellationToken );

      /// <summary>
      /// Every task is created eagerly here with the same context and token, so each task object
      /// exists even when its stage is later skipped.
      /// </summary>
      public DocxRedlinePdfForExportComparison( 
         PreprocessedComparisonContext context, 
         CancellationToken cancellationToken,
         DocxRevisionTask.Factory revisionTaskFactory,
         DocxRedlineTask.Factory redlineTaskFactory,
         DocxRedlinePdfTask.Factory redlinePdfTaskFactory,
         DocxChangeListTask.Factory changeListTaskFactory,
         DocxRedlinePdfFilterPagesTask.Factory changedPagedTaskFactory,
         DocxRedlineDeparturesTableTask.Factory departuresTableTaskFactory ) : base( context )
      {
         this.context = context;
         this.cancellationToken = cancellationToken;
         this.revisionTask = revisionTaskFactory( context, cancellationToken );
         this.redlineTask = redlineTaskFactory( context, cancellationToken );
         this.redlinePdfTask = redlinePdfTaskFactory( context, cancellationToken );
         this.changeListTask = changeListTaskFactory( context, cancellationToken );
         this.changedPagedTask = changedPagedTaskFactory( context, cancellationToken );
         this.departuresTableTask = departuresTableTaskFactory( context, cancellationToken );
      }

      protected override async Task<RedlineComparisonResult> PerformCompare()
      {
         NotifyStart( revisionTask );
         var tcCompareResponse = await revisionTask.Run().ConfigureAwait( false );
         var revisionDocxFilePath = tcCompareResponse.RevisionDocxFilePath
            .AssertNotNull();

         // Cancellation is checked explicitly only here, between the revision and redline stages;
         // each task also receives the token.
         cancellationToken.ThrowIfCancellationRequested();

         var redlineMarkupScheme = context.RedlineProfile.RedlineMarkupScheme;
         // The redline task gets settings passed through WithoutRevisionLines, while the
         // unmodified scheme's RevisedLine mark is still what decides below whether a change list
         // is built.
         var redlineSettings = redlineMarkupScheme.WithoutRevisionLines();
         NotifyStart( redlineTask );
         var redlineResponse = await redlineTask.Run(
            revisionDocxFilePath,
            redlineSettings ).ConfigureAwait( false );
         var redlineBaseFilePath = redlineResponse.RedlineBaseFilePath.AssertNotNull();
         var redlineFilePath = redlineResponse.RedlineFilePath.AssertNotNull();

         // In case we need them:
         FilePath changeListPath = null;
         FilePath clausesPath = null;
         IReadOnlyList<int> changedPageIndices = null;

         // A change list is needed if revised lines are marked, or if changed pages or a
         // departures table are requested. For example, mark None and a null descriptor give
         // false, so changeListPath stays null and the PDF task receives null.
         bool shouldGenerateChangeListsForFilteringRedlinePdfPages = redlineMarkupScheme.RevisedLine.Mark != RedlineMark.None ||
            ShouldGenerateFilteredChangedPages() ||
            ShouldGenerateDeparturesTable();

         if ( shouldGenerateChangeListsForFilteringRedlinePdfPages )
         {
            var changeListResponse = await changeListTask.Run( redlineBaseFilePath )
               .ConfigureAwait( false );
            changeListPath = changeListResponse.ChangeListPath;
            clausesPath = changeListResponse.ClausesPath;
            changedPageIndices = changeListResponse.ChangedPageIndices;
         }

         NotifyStart( redlinePdfTask );
         var redlinePdfResponse = await redlinePdfTask.Run( 
            redlineFilePath, 
            changeListPath )
               .ConfigureAwait( false );

         FilterPdfPagesResponse filteredPages = null;
         // Filtering uses changedPageIndices, which are only filled when the change list stage
         // ran; a true result here also made the condition above true, so that stage has run.
         if ( ShouldGenerateFilteredChangedPages() )
         {
            filteredPages = await changedPagedTask.Run(
               redlinePdfResponse.RedlinePdfFilePath.AssertNotNull(),
               changedPageIndices.AssertNotNull() );
         }

         RedlineDeparturesTableResponse departuresTable = null;
         // The departures table likewise needs both the change list and clauses paths, which only
         // the change list stage fills in.
         if ( ShouldGenerateDeparturesTable() )
         {
            departuresTable = await departuresTableTask.Run(
               changeListPath.AssertNotNull(),
               clausesPath.AssertNotNull() );
         }

         // The redline and PDF stages are handed over through ToTask rather than as their
         // responses, and three slots are passed as null.
         return new RedlineComparisonResult(
            context,
            tcCompareResponse,
            null,
            null,
            redlineTask.ToTask(),
            redlinePdfTask.ToTask(),
            null,
            filteredPages,
            departuresTable
            );
      }

      /// <summary>
      /// A missing descriptor counts as not requested, through the null-conditional access and the
      /// ?? false fallback; the same holds for the departures table check.
      /// </summary>
      private bool ShouldGenerateFilteredChangedPages()
      {
         return context.Settings.Descriptor?.Files.Contains( CompareFileType.ChangedPages ) ?? false;
      }

      private bool ShouldGenerateDeparturesTable()
      {
         return context.Settings.Descriptor?.Files.Contains( 
            CompareFileType.DeparturesTable ) ?? false;
      }
   }
}
