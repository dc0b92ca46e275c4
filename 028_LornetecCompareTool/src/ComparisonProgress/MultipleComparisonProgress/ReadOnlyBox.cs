namespace Lornetec.CompareTool.ComparisonProgress.MultipleComparisonProgress;

/// <summary>
/// A fixed pair handed to a web view as one payload: the available items and the one selected among them.
/// </summary>
public sealed record ReadOnlyBox<TItems, TSelected>(TItems Items, TSelected Selected);
