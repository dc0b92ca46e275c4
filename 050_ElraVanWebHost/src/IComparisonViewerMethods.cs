/*
 * Declares the commands a host can issue to a comparison viewer: selecting changes, setting
 * documents, data and scroll-map links, and toggling panels and view options.
 */
namespace ElraVan.WebHost;

using System.Collections.Generic;

public interface IComparisonViewerMethods
{
	void SelectChanges(List<string> operationIds);

	/// <summary>
	/// Page indexes are typed as double, so this signature does not rule out fractional values.
	/// </summary>
	void SetChangedPageIndexes(
		EDocumentContext documentContext,
		List<double> changedPageIndexes);

	void SetData(EDataLinkKey dataFormat, string link);

	void SetDebugTools(bool enabled);

	void SetDocument(
		EDocumentContext documentContext,
		string link,
		bool isPlaceholder,
		bool reloadMountedPages);

	void SetHelpOpen(bool value);

	void SetNextSteps(List<INextStepCategory> value);

	void SetOperationListOpen(bool value);

	void SetScrollMap(EDocumentContextPair documentContextPair, string link);

	void SetSyncScroll(bool value);

	void SetViewType(EViewType value);

	void SubmitRequest(string requestId, string value);

	void ToggleDebugTools();
}
