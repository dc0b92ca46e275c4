namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>
/// Verification of the assembled document itself, not of the inputs.
/// <see cref="PageCount"/> is what the assembled file contains on reopen;
/// <see cref="Expected"/> is what the inputs should produce. A mismatch means
/// something appended or skipped a page the assembler didn't know about, and the
/// writer refuses rather than shipping it.
/// </summary>
/// <param name="Expected">
/// <see cref="PageCountPredictor"/>'s total for the concrete inputs it was given.
/// </param>
/// <param name="PageCount">The assembled file's page count, measured on reopen.</param>
public sealed record AssemblyVerification(int Expected, int PageCount)
{
    /// <summary>
    /// The expected and actual counts agree.
    ///
    /// <para>
    /// This is the single invariant the writer enforces before it will write a
    /// byte: a divergence means something appended or skipped a page the
    /// assembler did not know about, and shipping it anyway gives every order
    /// pages at the wrong offsets. See
    /// <see cref="ShelfAssembler.WriteVerifiedFile(string, System.Func{PdfDocument, AssemblyVerification})"/>.
    /// </para>
    /// </summary>
    public bool Matches => Expected == PageCount;
}

/// <summary>Where one placed item landed in the finished assembly.</summary>
/// <remarks>
/// Also everything the index and a diagnostic reader need, so neither has to be
/// handed the <see cref="PositionedCatalog"/> or the resolved data alongside it —
/// each of those also carries the records this record must not, and a consumer
/// drawn toward them is drawn toward a member that was not meant to be used.
/// </remarks>
public sealed record EntryPlacement
{
    /// <summary>Which item this is.</summary>
    public required string Id { get; init; }

    /// <summary>Its kind.</summary>
    public required Positioned.BlockKind Kind { get; init; }

    /// <summary>What it contributed.</summary>
    public required string Label { get; init; }

    /// <summary>The item's name as grouped, punctuation intact.</summary>
    public required string DisplayKey { get; init; }

    /// <summary>The item's alphabetising key.</summary>
    public required string SortKey { get; init; }

    /// <summary>The catalog's group, by label — for the grouped index's headings.</summary>
    public required string Group { get; init; }

    /// <summary>The position the item was given, shelf order.</summary>
    public required int CatalogPosition { get; init; }

    /// <summary>The page, relative to single-sided content — cover 0, front matter after it.</summary>
    public required int PageInLogical { get; init; }

    /// <summary>The sheet it landed on, within the content alone.</summary>
    public required int SheetInLogical { get; init; }

    /// <summary>How many pages it fills.</summary>
    public required int PageSpan { get; init; }

    /// <summary>What was there to place — e.g. "true", or the item's rotation.</summary>
    public required string Detail { get; init; }
}
