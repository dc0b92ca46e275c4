/*
 * Runs a two-step DOCX comparison in which a revision task produces a revision document and an
 * annotation task then runs on that document's path. The revision response is wrapped with the
 * context in a TcComparisonResult.
 */
using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareTool.ComparisonExecution.Tasks;
using Lornetec.CompareTool.ComparisonProgress.MultipleComparisonProgress;

namespace Lornetec.CompareTool.ComparisonExecution
{
   public class DocxRevisionComparison : ComparisonBase<TcComparisonResult>
   {
      public delegate DocxRevisionComparison Factory( PreprocessedComparisonContext context, CancellationToken cancellationToken );

      private readonly DocxRevisionTask compareTask;
      private readonly AnnotateMetadataTask annotationTask;

      public DocxRevisionComparison( PreprocessedComparisonContext context,
         CancellationToken cancellationToken, 
         DocxRevisionTask.Factory compareTaskFactory, 
         AnnotateMetadataTask.Factory annotationTaskFactory ) : base( context )
      {
         compareTask = compareTaskFactory( context, cancellationToken );
         annotationTask = annotationTaskFactory( context, cancellationToken );
      }

      protected override async Task<TcComparisonResult> PerformCompare()
      {
         NotifyStart( compareTask );
         var compareResponse = await compareTask.Run().ConfigureAwait(false);

         // Annotation is awaited before the result is built, so it has finished when the result is
         // returned; its own response is discarded.
         await annotationTask.Run( compareResponse.RevisionDocxFilePath ).ConfigureAwait(false);

         return new TcComparisonResult( context, compareResponse );
      }
   } 
}
