namespace Lornetec.Bind.Engine.Views.Numbering;

/// <summary>
/// Bundle document: carries its identity, title, page count, optional date
/// and per-version page counts.
/// </summary>
internal sealed record NumberingDocument
{
  /// <summary>
  /// Builds one bundle document.
  /// </summary>
  /// <param name="Id">The document id.</param>
  /// <param name="Title">The human-readable document title.</param>
  /// <param name="PageCount">The document page count.</param>
  /// <param name="Date">The optional document date.</param>
  public NumberingDocument(string Id, string Title, int PageCount, string? Date = null)
  {
    this.Id = Id;
    this.Title = Title;
    this.PageCount = PageCount;
    this.Date = Date;
    // VersionPages starts empty, so Pages falls back to PageCount for every version until an
    // object initializer supplies overrides.
    this.VersionPages = new Dictionary<int, int>();
  }

  /// <summary>
  /// Gets the Id.
  /// </summary>
  public string Id { get; init; }

  /// <summary>
  /// Gets the Title.
  /// </summary>
  public string Title { get; init; }

  /// <summary>
  /// Gets the PageCount.
  /// </summary>
  public int PageCount { get; init; }

  /// <summary>
  /// Gets the Date.
  /// </summary>
  public string? Date { get; init; }

  /// <summary>
  /// Gets the VersionPages.
  /// </summary>
  public IReadOnlyDictionary<int, int> VersionPages { get; init; }

  /// <summary>
  /// Answers Pages.
  /// </summary>
  public int Pages(int? version)
  {
    // A null version, or one without an override, uses PageCount. For example, with PageCount 12
    // and overrides {2: 14}, Pages(2) is 14 and Pages(3) is 12.
    if (version is int revision &&
      this.VersionPages.TryGetValue(revision, out int pages))
    {
      return pages;
    }

    return this.PageCount;
  }

  /// <summary>
  /// Deconstructs the document into its constructor values.
  /// </summary>
  public void Deconstruct(out string Id, out string Title, out int PageCount, out string? Date)
  {
    // VersionPages is not returned, so a positional pattern cannot see per-version counts.
    Id = this.Id;
    Title = this.Title;
    PageCount = this.PageCount;
    Date = this.Date;
  }
}
