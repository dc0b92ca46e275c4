/*
 * Tests DelInsSorter.Sort, which takes an edit script of Equal and DelIns operations and splits
 * changes into smaller operations under the given CharacterOptions. Joining every operation's left
 * text, or every operation's right text, must still rebuild each input text exactly.
 */
using System.Linq;
using Lornetec.CDiff;
using Lornetec.Collections;
using Lornetec.Compare.Common;
using Lornetec.Compare.Common.LocalCleanup;
using Xunit;

namespace Lornetec.Common.Tests;

public class DelInsSorterTests
{
    /// <summary>
    /// MatchToMoveConverterTests also uses these options: comma is an extra word boundary, newline
    /// delimits paragraphs, and there are no sentinels.
    /// </summary>
    internal static readonly CharacterOptions Options = new(
        AdditionalWordBoundaries: new[] { ',' },
        GrammarAgnosticCharacters: Lornetec.Compare.Common.CharSet.Empty,
        Sentinels: new char[0],
        ParagraphDelimiters: new[] { '\n' },
        LocalCleanupStrategy: LocalCleanupStrategy.CharacterLevel);

    [Fact]
    public void Sorting_splits_a_change_into_chunks_that_still_spell_both_texts()
    {
        Operation[] operations =
        {
            new Equal("Intro. "),
            new DelIns("The cat sat. It ran away.\nNext line", "A dog sat. It hid quickly.\nOther line"),
            new Equal(" end."),
        };

        var sorted = DelInsSorter.Sort(operations, Options).ToList();

        // The test only requires the count to grow; the exact split points are not asserted.
        Assert.True(sorted.Count > operations.Length);
        Assert.Equal("Intro. The cat sat. It ran away.\nNext line end.", string.Concat(sorted.Select(o => o.LeftText)));
        Assert.Equal("Intro. A dog sat. It hid quickly.\nOther line end.", string.Concat(sorted.Select(o => o.RightText)));
    }

    [Fact]
    public void A_pure_insertion_is_left_as_it_is()
    {
        Operation[] operations = { new Equal("Same "), new DelIns("", "added"), new Equal(" text") };

        var sorted = DelInsSorter.Sort(operations, Options).ToList();

        // A DelIns whose deletion is empty stays a single operation, so the count remains 3.
        Assert.Equal(3, sorted.Count);
        Assert.Equal("added", sorted[1].Ins.ToString());
        Assert.Equal("", sorted[1].Del.ToString());
    }
}
