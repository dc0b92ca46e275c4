using Lornetec.Docx.Compare.Config;
using Lornetec.Docx.Format.Numbering;
using Lornetec.Docx.Format.Numbering.Ordinals;

namespace Lornetec.Docx.Compare.Preprocessing.Steps.NumberingAlignment;

/// <summary>
/// Responsible for assessing whether the <see cref="NumberingLevel"/> objects relating to the provided abstract numbering definition IDs for a matching pair of elements
/// are equivalent (i.e., they, e.g., render the same numbering) or whether an alignment of the two elements' numbering properties is necessary.
/// </summary>
internal class NumberingLevelComparer(ILevelProvider levelProvider, DocxCompareConfig config)
{
    public bool AreEquivalent(IdPair ids, LevelPair levels)
    {
        var (left, right) = ids;
        var (leftLevel, rightLevel) = levels;
        
        // Neither paragraph names a level, so there is nothing that could render differently.
        if (leftLevel is null && rightLevel is null)
            return true;
        
        if (leftLevel is null || rightLevel is null)
            return false;
        
        // The IDs must match the provider: abstract IDs for the abstract provider, num IDs for the
        // effective one.
        var leftEffectiveLevel = levelProvider.GetLevel(left, leftLevel);
        var rightEffectiveLevel = levelProvider.GetLevel(right, rightLevel);
        
        var leftKey = ToKey(leftEffectiveLevel);
        var rightKey = ToKey(rightEffectiveLevel);
        
        // Record equality compares field by field; two unresolved levels give two null keys and
        // count as equivalent.
        return leftKey == rightKey;
    }

    private record Key(int Start, OrdinalFormat Format, string? LevelText, bool IsLegal);

    private Key? ToKey(NumberingLevel? level)
    {
        if (level is null)
            return null;

        // Unless layout changes are shown, surrounding whitespace in the level text is ignored, so
        // "1. " and "1." match.
        var levelText = config.StyleChanges.LayoutChanges == StyleChangeState.Show ? level.LevelText : level.LevelText.Trim();

        return new Key(
            (int) level.Start,
            level.Format,
            levelText,
            level.IsLegal
        );
    }
}
