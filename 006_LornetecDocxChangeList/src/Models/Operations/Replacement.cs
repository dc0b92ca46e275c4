using Lornetec.Docx.ChangeList.Models.Primitives;
using Lornetec.Docx.ChangeList.Models.Tokens;
using Lornetec.Utilities.NetStandard.Collections;
using Newtonsoft.Json;
using System.Linq;

namespace Lornetec.Docx.ChangeList.Models.Operations;

/// <summary>
///     Represents a text change where something is removed, plus something else is added. This type represents an
///     operation that has been identified as a single semantic change, which is the combination of a
///     <see cref="Deletion" /> and <see cref="Insertion" />.
/// </summary>
internal sealed record Replacement: IOperation
{
    /// <summary>
    ///     Constructor used by Json.NET deserialization.
    /// </summary>
    [JsonConstructor]
    private Replacement(string author, Token deletion, Token insertion)
    {
        // Json.NET binds the constructor parameters by name, so author, deletion and insertion
        // must keep matching the serialized property names or those values come back unset.
        this.Author = author;
        this.Deletion = deletion;
        this.Insertion = insertion;
        // Region is computed once here and has no setter, so a with-expression that swaps Deletion
        // or Insertion keeps the region of the original pair. It always covers whichever of the
        // two tokens are present, and value equality compares it along with the tokens.
        this.Region = new[] { deletion, insertion }
                                .Where(token => token != null)
                                .ToArray()
                                .AggregateRegions()
                                .AsFullRegion();
    }

    /// <summary>
    ///     Gets the type of operation.
    /// </summary>
    public OperationType Type => OperationType.Replacement;

    /// <summary>
    ///     Gets the person who removed the section.
    /// </summary>
    public string Author { get; }

    /// <summary>
    ///     Gets the content that was removed.
    /// </summary>
    /// <remarks>
    ///     This directly corresponds to the Word tag <c>w:del</c>.
    /// </remarks>
    public Token? Deletion { get; init; }

    /// <summary>
    ///     Gets the content that was added.
    /// </summary>
    /// <remarks>
    ///     This directly corresponds to the Word tag <c>w:ins</c>.
    /// </remarks>
    public Token? Insertion { get; init; }

    /// <summary>
    ///     Gets a list of overlapping character regions in the document text.
    /// </summary>
    /// <remarks>
    ///     A region is a publicly consumable concept used for identifying similar modified regions from different comparison
    ///     sources. A region may be split amongst multiple operations. Additionally, insertions, commented text, removed
    ///     text, or formatted text are all examples of regions.
    /// </remarks>
    public ImmutableList<Region> Region { get; }

    /// <inheritdoc />
    public override string ToString() => $"Replacement({Deletion}, {Insertion})";

    /// <summary>
    ///     Constructs a replacement description for a deletion followed by an insertion.
    /// </summary>
    /// <param name="author">The author of this change</param>
    /// <param name="deletion">The deletion token</param>
    /// <param name="insertion">The insertion token</param>
    /// <returns>A new replacement description</returns>
    public static Replacement From(string author, Token? deletion, Token? insertion)
        => new(author, deletion!, insertion!);
}
