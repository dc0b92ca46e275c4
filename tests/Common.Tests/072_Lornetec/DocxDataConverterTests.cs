/*
 * Tests DocxDataConverter, which turns raw docx comparison JSON into the ideal comparison data
 * model. Each test deserialises a JSON literal with RawInputJson, converts it, and inspects the
 * inline tokens, operations and move details. Together the tests cover id normalisation, dropped
 * token and operation kinds, occurrence suffixes for repeated ids, content keys, move pairing,
 * placeholders for referenced tokens that do not exist, and input without operations.
 */
using System.Linq;
using Lornetec.ComparisonData.Converters;
using Lornetec.ComparisonData.Converters.Docx;
using Lornetec.ComparisonData.Converters.Ideal;
using Xunit;
using IdealData = Lornetec.ComparisonData.Converters.Ideal.ComparisonData;

namespace Lornetec.Common.Tests;

public class DocxDataConverterTests
{
    /// <summary>
    /// Every conversion gets its own new OperationIdSession, so nothing held in a session carries
    /// over between tests.
    /// </summary>
    private static IdealData Convert(string json) =>
        DocxDataConverter.Convert(RawInputJson.Deserialize<RawDocxData>(json), new OperationIdSession());

    [Fact]
    public void Convert_MapsTokensOperationsAndContentKeys()
    {
        // Token 2 has a numeric id, t3 is only a line break, and r1 is a range marker. The
        // operations delete t1 twice and include one unknown type.
        var result = Convert("""
        {
          "documentTokens": [
            { "token": { "id": "t1", "type": "text", "text": "Hello   World" },
              "regions": [ { "pageIndex": 2, "rectangles": [ [ [1, 2], [3, 4] ] ] } ] },
            { "token": { "id": 2, "type": "text", "text": "Bye" } },
            { "token": { "id": "t3", "type": "text", "text": "\r\n" } },
            { "token": { "id": "r1", "type": "commentRangeStart" } }
          ],
          "operations": [
            { "operation": { "type": "deletion", "tokenId": "t1" } },
            { "operation": { "type": "insertion", "tokenId": "2" }, "part": { "partType": "header", "id": "h1" } },
            { "operation": { "type": "deletion", "tokenId": "t1" } },
            { "operation": { "type": "unknown-kind", "tokenId": "t1" } }
          ]
        }
        """);

        var tokens = result.DocumentTokens.Inline;
        // Range markers are ignored; a numeric id becomes its text; CR/LF-only text becomes a line break.
        Assert.Equal(new[] { "t1", "2", "t3" }, tokens.Select(t => t.Id));
        Assert.Equal("break-line", tokens[2].Kind);
        Assert.Null(tokens[2].Value);
        // Each rectangle arrives as [[left, top], [right, bottom]], so [[1,2],[3,4]] becomes left
        // 1, top 2, right 3, bottom 4.
        var rect = tokens[0].Regions!.Single().Rectangles.Single();
        Assert.Equal((1d, 2d, 3d, 4d), (rect.Left, rect.Top, rect.Right, rect.Bottom));
        // The page index is kept as given (2), not shifted.
        Assert.Equal(2, tokens[0].Regions![0].PageIndex);

        // Unknown operation types are dropped; repeated ids get an occurrence suffix.
        var ops = result.ComparisonOperations.Inline;
        Assert.Equal(new[] { "deletion:t1", "insertion:2", "deletion:t1#2" }, ops.Select(o => o.Id));
        // A deletion refers only to the original side, so Modified is null. The operation without
        // a part has a null Part, while the header part keeps its kind and id.
        Assert.Equal("t1", ops[0].TokenId!.Original);
        Assert.Null(ops[0].TokenId!.Modified);
        Assert.Null(ops[0].Part);
        Assert.Equal("header", ops[1].Part!.Kind);
        Assert.Equal("h1", ops[1].Part!.Id);

        // Content keys use normalised (lower-cased, whitespace-collapsed) text, so equal edits share a key.
        Assert.Equal(ContentKeyBuilder.ExactTextKey("deletion", "hello world", null), ops[0].ContentKey);
        Assert.Equal(ops[0].ContentKey, ops[2].ContentKey);
        Assert.Equal(ContentKeyBuilder.ExactTextKey("insertion", null, "bye"), ops[1].ContentKey);
    }

    [Fact]
    public void Convert_PairsMovesAndAddsPlaceholdersForMissingTokens()
    {
        // m1 has both a moveFrom and a moveTo, "lonely" has only a moveFrom, and the insertion
        // points at a token id "gone" that documentTokens does not contain.
        var result = Convert("""
        {
          "documentTokens": [ { "token": { "id": "t1", "type": "text", "text": "kept" } } ],
          "operations": [
            { "operation": { "type": "moveFrom", "moveName": "m1", "regions": [ { "pageIndex": 0 } ] } },
            { "operation": { "type": "moveTo", "moveName": "m1",
                "subOperations": [ { "type": "moveToInsertion", "tokenId": "x9" }, { "type": "bogus", "tokenId": "t1" } ] } },
            { "operation": { "type": "moveFrom", "moveName": "lonely" } },
            { "operation": { "type": "insertion", "tokenId": "gone" } }
          ]
        }
        """);

        // Only the paired move m1 produces move details, and its single part refers to region
        // tokens generated from the move name.
        var move = Assert.Single(result.MoveOperationDetails.Inline);
        Assert.Equal("m1", move.Id);
        var part = Assert.Single(move.Parts);
        Assert.Equal("generated-m1-original", part.TokenId.Original);
        Assert.Equal("generated-m1-modified", part.TokenId.Modified);
        // The moveToInsertion sub-operation becomes an insertion on the modified side, and the
        // "bogus" one is dropped.
        var sub = Assert.Single(part.SubOperations);
        Assert.Equal("insertion", sub.Kind);
        Assert.Equal("x9", sub.TokenId!.Modified);

        var ops = result.ComparisonOperations.Inline;
        // Each move half still becomes an operation, including the unpaired one, with an id
        // prefixed move-origin or move-destination.
        Assert.Equal(new[] { "move-origin:m1", "move-destination:m1", "move-origin:lonely", "insertion:gone" }, ops.Select(o => o.Id));
        Assert.Equal("m1", ops[0].MoveId);
        // A move operation has no token of its own, so it gets the orphan content key.
        Assert.Equal(ContentKeyBuilder.Orphan(), ops[0].ContentKey);

        var tokens = result.DocumentTokens.Inline;
        // The ids generated for the move part exist as region tokens.
        Assert.Contains(tokens, t => t.Id == "generated-m1-original" && t.Kind == "region");
        // Referenced ids with no token get "[DATA MISSING]" placeholders; an unpaired move gets none.
        var missing = tokens.Where(t => t.Value == "[DATA MISSING]").Select(t => t.Id).ToList();
        Assert.Contains("x9", missing);
        Assert.Contains("gone", missing);
        Assert.DoesNotContain(tokens, t => t.Id.Contains("lonely"));
        // The placeholder text feeds the content key like real text, lower-cased.
        Assert.Equal(ContentKeyBuilder.ExactTextKey("insertion", null, "[data missing]"), ops[3].ContentKey);
    }

    [Fact]
    public void Convert_WithoutOperations_ReturnsEmptyModelThatStillSerializesAllGroups()
    {
        // With no operations in the input, the converter returns no tokens either, even though the
        // input has one.
        var result = Convert("""{ "documentTokens": [ { "token": { "id": "t1", "type": "text", "text": "x" } } ] }""");

        Assert.Empty(result.DocumentTokens.Inline);
        Assert.Empty(result.ComparisonOperations.Inline);
        // Serialisation still writes every group, even empty ones such as commentDetails, but
        // leaves out inlineMarkupScheme.
        var json = ComparisonDataJson.Serialize(result);
        Assert.Contains("\"documentTokens\"", json);
        Assert.Contains("\"commentDetails\"", json);
        Assert.DoesNotContain("inlineMarkupScheme", json);
    }
}
