namespace Lornetec.Bind.Engine.Views.Numbering;

/// <summary>
/// Final: one frozen numbering snapshot row for a
/// final section.
/// </summary>
internal sealed record FinalSnapshotRow
{
  /// <summary>
  /// Builds one final snapshot row.
  /// </summary>
  /// <param name="EntryId">The frozen entry id.</param>
  /// <param name="Label">The frozen label.</param>
  /// <param name="PageCount">The frozen page count.</param>
  /// <param name="Excluded">Whether the row is excluded.</param>
  public FinalSnapshotRow(
    string EntryId,
    string Label,
    int PageCount,
    bool Excluded = false)
  {
    // Excluded defaults to false, so a row counts unless the caller marks it otherwise.
    this.EntryId = EntryId;
    this.Label = Label;
    this.PageCount = PageCount;
    this.Excluded = Excluded;
  }

  /// <summary>
  /// Gets the EntryId.
  /// </summary>
  public string EntryId { get; init; }

  /// <summary>
  /// Gets the Label.
  /// </summary>
  public string Label { get; init; }

  /// <summary>
  /// Gets the PageCount.
  /// </summary>
  public int PageCount { get; init; }

  /// <summary>
  /// Gets the Excluded.
  /// </summary>
  public bool Excluded { get; init; }

  /// <summary>
  /// Deconstructs the row into its constructor values.
  /// </summary>
  public void Deconstruct(
    out string EntryId,
    out string Label,
    out int PageCount,
    out bool Excluded)
  {
    // All four values are returned. Since they are two strings, an int and a bool, record equality
    // compares rows by content.
    EntryId = this.EntryId;
    Label = this.Label;
    PageCount = this.PageCount;
    Excluded = this.Excluded;
  }
}
