/*
 * Bundles a DOCX comparison's context and compare response with handles to redline outputs that
 * may still be pending: tasks, an observable stream of viewer PDF responses, and two plain
 * responses.
 */
using System;
using System.Threading.Tasks;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareTool.ComparisonExecution.Tasks;

namespace Lornetec.CompareTool.ComparisonProgress.ComparisonResults;

/// <summary>
/// Every member after Response defaults to null, so a result can be built from just the context and
/// compare response.
/// </summary>
public readonly record struct DocxRedlineComparisonResult(
   PreprocessedComparisonContext Ctx,
   DocxCompareResponse Response,
   Task<DocxRedlineChangeListResponse>? ChangeListGenerationTask = null,
   IObservable<DocxViewerPdfResponse>? ViewerPdfGenerationTask = null,
   Task<DocxRedlineResponse>? RedlineDocxGenerationTask = null,
   Task<DocxRedlinePdfResponse>? RedlinePdfGenerationTask = null,
   Task<DocxThreePaneViewResponse>? ThreePaneViewDataTask = null,
   FilterPdfPagesResponse? RedlinePdfChangedPagesResponse = null,
   RedlineDeparturesTableResponse? DeparturesTableResponse = null,
   Task<RedlineViewDocuments>? ViewDocumentsTask = null) : IComparisonResult;
