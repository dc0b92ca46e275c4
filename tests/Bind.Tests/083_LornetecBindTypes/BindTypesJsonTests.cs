/*
 * Checks that Bind types read and write JSON as expected, mostly through BindJson.Options. The
 * union converter picks an UnlockResultDto case from the "ok" value. A literal enum converter
 * keeps stored text byte for byte, even alongside the options-wide camelCase enum converter.
 * Operations round-trip through a "kind" discriminator and require their payload, and unset
 * optional payload fields are left out of the output.
 */
using System.Text.Json;
using Lornetec.Bind.Types;
using Xunit;

namespace Lornetec.Bind.Tests;

public class BindTypesJsonTests
{
    [Fact]
    public void UnionConverter_PicksCaseByOkValue()
    {
        // "ok": true selects the Ok case and reads its jobId.
        var ok = JsonSerializer.Deserialize<UnlockResultDto>("""{"ok":true,"jobId":"j1"}""", BindJson.Options);
        var notOk = JsonSerializer.Deserialize<UnlockResultDto>("""{"ok":false}""", BindJson.Options);

        Assert.Equal("j1", Assert.IsType<UnlockResultOkDto>(ok).JobId);
        // The JSON carries no errorKey, so "wrongPassword" must come from the NotOk case itself.
        Assert.Equal("wrongPassword", Assert.IsType<UnlockResultNotOkDto>(notOk).ErrorKey);
    }

    [Fact]
    public void UnionConverter_ThrowsWhenNoCaseMatches()
    {
        // Both an object without "ok" and a non-object are refused instead of defaulting to either
        // case.
        Assert.Throws<JsonException>(() => JsonSerializer.Deserialize<UnlockResultDto>("""{"jobId":"j1"}""", BindJson.Options));
        Assert.Throws<JsonException>(() => JsonSerializer.Deserialize<UnlockResultDto>("[]", BindJson.Options));
    }

    [Fact]
    public void LiteralEnumConverter_KeepsStoredTextExactly()
    {
        // Serialized without BindJson.Options, so the converter must be attached to the enum type;
        // the stored text includes its spaces.
        Assert.Equal("\" to \"", JsonSerializer.Serialize(TemplateSettingsLabelsPageRangeSeparator.To));
        Assert.Equal(TemplateSettingsLabelsPageRangeSeparator.To,
            JsonSerializer.Deserialize<TemplateSettingsLabelsPageRangeSeparator>("\" to \""));
        // A trimmed text is a different value and is refused.
        Assert.Throws<JsonException>(() => JsonSerializer.Deserialize<TemplateSettingsLabelsPageRangeSeparator>("\"to\""));
    }

    [Fact]
    public void BindJsonOptions_KeepAnEnumsOwnConverter()
    {
        // The options-wide camelCase enum converter must not shadow the literal converter.
        Assert.Equal("\" to \"", JsonSerializer.Serialize(TemplateSettingsLabelsPageRangeSeparator.To, BindJson.Options));
        // Origin has no literal converter and falls to the camelCase converter: Manual becomes
        // "manual".
        Assert.Equal("\"manual\"", JsonSerializer.Serialize(Origin.Manual, BindJson.Options));
    }

    [Fact]
    public void Operation_RoundTripsThroughKindDiscriminator()
    {
        Operation op = new OperationRemoveMatterTerm
        {
            Id = "op-1", Scope = OperationScope.Matter, Summary = "", Origin = Origin.Manual, History = [],
            Payload = new OperationPayloadsRemoveMatterTerm { Text = "Acme" },
        };

        var json = JsonSerializer.Serialize(op, BindJson.Options);
        // The discriminator is the camelCase name of the operation case.
        Assert.Contains("\"kind\":\"removeMatterTerm\"", json);

        var back = Assert.IsType<OperationRemoveMatterTerm>(JsonSerializer.Deserialize<Operation>(json, BindJson.Options));
        Assert.Equal("Acme", back.Payload.Text);
    }

    [Fact]
    public void Operation_WithoutPayloadFailsToRead()
    {
        // Every field but payload is present, so the missing payload alone makes the read fail.
        const string json = """{"kind":"removeFromLibrary","id":"op-1","scope":"document","summary":"","origin":"manual","history":[]}""";
        Assert.Throws<JsonException>(() => JsonSerializer.Deserialize<Operation>(json, BindJson.Options));
    }

    [Fact]
    public void RedactRectsPayload_LeavesOutUnsetOptionalFields()
    {
        var payload = new OperationPayloadsRedactRects
        {
            RedactionSetId = "set-1",
            Rects = [new PdfRect { X = 1, Y = 2, W = 3, H = 4 }],
        };

        var json = JsonSerializer.Serialize(payload, BindJson.Options);

        // Leaving reasonCode and intent unset keeps their names out of the JSON entirely.
        Assert.DoesNotContain("reasonCode", json);
        Assert.DoesNotContain("intent", json);
        var back = JsonSerializer.Deserialize<OperationPayloadsRedactRects>(json, BindJson.Options)!;
        // The round trip keeps the rectangle's numbers, here W = 3.
        Assert.Equal(3, back.Rects[0].W);
    }
}
