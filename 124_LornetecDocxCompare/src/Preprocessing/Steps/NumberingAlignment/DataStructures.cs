/*
 * Pairs the numbering properties of matched left and right elements and turns them into pairs of
 * numbering IDs, level indices or abstract numbering IDs. The numbering-to-abstract lookup is
 * built once in the constructor and reused by every later call.
 */
using Lornetec.Docx.Compare.Config;
using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Numbering;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Compare.Preprocessing.Steps.NumberingAlignment;

internal record NumPrPair(Lornetec.Docx.Format.Styles.NumPr Left, Lornetec.Docx.Format.Styles.NumPr Right);
internal record IdPair(string Left, string Right);
/// <summary>
/// Either level may be null, because ToLevelPair copies ILvl as-is from each side.
/// </summary>
internal record LevelPair(string? Left, string? Right);

internal class NumPrPairMapper
{
    private readonly Dictionary<string, string> _numIdToAbstractIdMapping;

    public NumPrPairMapper(IReadOnlyDocxDocument document)
    {
        // Keys are the numbering definition IDs and values are their abstract numbering IDs, read
        // from one document's main part.
        _numIdToAbstractIdMapping = document.MainDocxPart.NumberingDefinitions
            .ToDictionaryIgnoringDoubles(
                kvp => kvp.Key,
                kvp => kvp.Value.AbstractNumberingDefinition.AbstractNumId
            );
    }

    /// <summary>
    /// AssertNotNull makes this fail when either side has no NumId.
    /// </summary>
    public IdPair ToNumIdPair(NumPrPair pair) =>
        new(
            pair.Left.NumId.AssertNotNull(),
            pair.Right.NumId.AssertNotNull()
        );

    public LevelPair ToLevelPair(NumPrPair pair) =>
        new(
            pair.Left.ILvl,
            pair.Right.ILvl
        );

    /// <summary>
    /// The dictionary indexer throws KeyNotFoundException when a NumId has no numbering definition
    /// in this document.
    /// </summary>
    public IdPair ToAbstractIdPair(NumPrPair numPrPair) => 
        new(
            _numIdToAbstractIdMapping[numPrPair.Left.NumId],
            _numIdToAbstractIdMapping[numPrPair.Right.NumId]
        );

    public IdPair ToAbstractIdPair(IdPair numIdPair) => 
        new(
            _numIdToAbstractIdMapping[numIdPair.Left],
            _numIdToAbstractIdMapping[numIdPair.Right]
        );
}
