namespace Lornetec.Bind.Engine.Views.Numbering;

using Lornetec.Bind.Types;

/// <summary>
/// Final: internal-only snapshot view of one final
/// section's numbering state.
/// </summary>
internal sealed record BundleFinal
{
  /// <summary>
  /// Builds one bundle final and seeds its numbering snapshot.
  /// </summary>
  /// <param name="Number">The final number.</param>
  /// <param name="PageCount">The final page count.</param>
  /// <param name="NumberingSnapshot">The frozen numbering snapshot.</param>
  public BundleFinal(
    int Number,
    int PageCount,
    IReadOnlyList<FinalSnapshotRow> NumberingSnapshot)
  {
    // CoverPages is not a constructor value and stays null unless an object initializer sets it.
    this.Number = Number;
    this.PageCount = PageCount;
    // Record equality compares this list by reference, so two finals holding equal rows in
    // separate lists are unequal.
    this.NumberingSnapshot = NumberingSnapshot;
  }

  /// <summary>
  /// Gets the Number.
  /// </summary>
  public int Number { get; init; }

  /// <summary>
  /// Gets the PageCount.
  /// </summary>
  public int PageCount { get; init; }

  /// <summary>
  /// Gets the frozen numbering snapshot.
  /// </summary>
  public IReadOnlyList<FinalSnapshotRow> NumberingSnapshot { get; init; }

  /// <summary>
  /// Gets the CoverPages.
  /// </summary>
  public int? CoverPages { get; init; }

  /// <summary>
  /// Deconstructs the final into its constructor values.
  /// </summary>
  public void Deconstruct(
    out int Number,
    out int PageCount,
    out IReadOnlyList<FinalSnapshotRow> NumberingSnapshot)
  {
    // CoverPages is left out, matching the three constructor values.
    Number = this.Number;
    PageCount = this.PageCount;
    NumberingSnapshot = this.NumberingSnapshot;
  }
}

/// <summary>
/// Bundle body. The section hierarchy lives in <see cref="Root"/>.
/// </summary>
internal sealed record NumberingBundle
{
  /// <summary>
  /// Builds one numbering bundle with an empty final list.
  /// </summary>
  /// <param name="Id">The bundle id.</param>
  /// <param name="State">The bundle state.</param>
  /// <param name="Root">The root section.</param>
  public NumberingBundle(string Id, BundleState State, BundleSection Root)
  {
    this.Id = Id;
    this.State = State;
    this.Root = Root;
    // Finals starts empty. RevisionKind and Starts are given values only by an object initializer.
    this.Finals = Array.Empty<BundleFinal>();
  }

  /// <summary>
  /// Gets the Id.
  /// </summary>
  public string Id { get; init; }

  /// <summary>
  /// Gets the State.
  /// </summary>
  public BundleState State { get; init; }

  /// <summary>
  /// Gets the Root.
  /// </summary>
  public BundleSection Root { get; init; }

  /// <summary>
  /// Gets the RevisionKind.
  /// </summary>
  public RevisionKind? RevisionKind { get; init; }

  /// <summary>
  /// Gets the Finals.
  /// </summary>
  public IReadOnlyList<BundleFinal> Finals { get; init; }

  /// <summary>
  /// Gets the Starts.
  /// </summary>
  public IReadOnlyList<SeriesStart> Starts { get; init; } = null!;

  /// <summary>
  /// Deconstructs the bundle into its constructor values.
  /// </summary>
  public void Deconstruct(out string Id, out BundleState State, out BundleSection Root)
  {
    // Only the constructor values are returned. RevisionKind, Finals and Starts must be read from
    // their properties.
    Id = this.Id;
    State = this.State;
    Root = this.Root;
  }
}
