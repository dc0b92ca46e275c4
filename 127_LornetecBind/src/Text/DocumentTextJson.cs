using System.IO.Compression;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Lornetec.Bind.Text;

/// <summary>
/// The <c>DocumentText</c> sidecar codec: whole-object GZip+JSON in the pdf2txt wire format —
/// <see cref="GlyphId"/> as <c>[frame,op,index]</c>, <see cref="Quad"/> as a flat 8-number array,
/// and <see cref="TextOrigin"/> and <see cref="PageClass"/> as strings. Shipping it here, next to its only producer,
/// spares the pdf2txt runtime a group and its tests a non-test <c>Text</c> call; conforming
/// non-C# producers rely on the documented schema, not this assembly. (Plan 3.3.3 (e).)
/// </summary>
public sealed class DocumentTextJson : IDocumentTextCodec
{
    public const int FormatVersion = 2;

    /// <summary>
    /// Web defaults give camelCase names and case-insensitive reads. Null properties are left out
    /// on write, so readers must treat an absent property as null.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web)
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        // TextOrigin as its wire name, not C#'s member name — conforming non-C# readers switch on
        // these exact strings; the name-baking idiom is the canonical kind serializers use.
        Converters = { new GlyphIdConverter(), new QuadConverter(),
                      new JsonStringEnumConverter<TextOrigin>(), new JsonStringEnumConverter<PageClass>() },
    };

    private sealed record Envelope(int Version, DocumentText Text);

    private sealed class GlyphIdConverter : JsonConverter<GlyphId>
    {
        public override GlyphId Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // The reader starts on the value's first token and must be left on its EndArray. So
            // each element is read exactly once, and a fourth element or a non-string frame
            // throws.
            if (reader.TokenType != JsonTokenType.StartArray || !reader.Read() || reader.TokenType != JsonTokenType.String)
                throw new JsonException("GlyphId must be [frame, op, index].");
            string frame = reader.GetString()!;
            if (!reader.Read() || reader.TokenType != JsonTokenType.Number) throw new JsonException("GlyphId must be [frame, op, index].");
            // GetInt32 throws on a fractional or out-of-range number instead of truncating it.
            int op = reader.GetInt32();
            if (!reader.Read() || reader.TokenType != JsonTokenType.Number) throw new JsonException("GlyphId must be [frame, op, index].");
            int index = reader.GetInt32();
            if (!reader.Read() || reader.TokenType != JsonTokenType.EndArray) throw new JsonException("GlyphId must be [frame, op, index].");
            return new GlyphId(frame, op, index);
        }

        public override void Write(Utf8JsonWriter writer, GlyphId value, JsonSerializerOptions options)
        {
            writer.WriteStartArray();
            writer.WriteStringValue(value.Frame);
            writer.WriteNumberValue(value.Op);
            writer.WriteNumberValue(value.Index);
            writer.WriteEndArray();
        }
    }

    private sealed class QuadConverter : JsonConverter<Quad>
    {
        public override Quad Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // Eight floats in wire order P0.X, P0.Y, P1.X through P3.Y. Write emits the points in
            // this same order, so the two must change together.
            Span<float> f = stackalloc float[8];
            if (reader.TokenType != JsonTokenType.StartArray) throw new JsonException("Quad must be an array of 8 numbers.");
            for (int i = 0; i < 8; i++)
            {
                if (!reader.Read() || reader.TokenType != JsonTokenType.Number) throw new JsonException("Quad must be an array of 8 numbers.");
                // Values are read as float, so wire numbers keep only single precision.
                f[i] = reader.GetSingle();
            }
            if (!reader.Read() || reader.TokenType != JsonTokenType.EndArray) throw new JsonException("Quad must be an array of 8 numbers.");
            return new Quad(new PdfPoint(f[0], f[1]), new PdfPoint(f[2], f[3]), new PdfPoint(f[4], f[5]), new PdfPoint(f[6], f[7]));
        }

        public override void Write(Utf8JsonWriter writer, Quad value, JsonSerializerOptions options)
        {
            writer.WriteStartArray();
            var points = new[] { value.P0, value.P1, value.P2, value.P3 };
            foreach (var p in points)
            {
                writer.WriteNumberValue(p.X);
                writer.WriteNumberValue(p.Y);
            }
            writer.WriteEndArray();
        }
    }

    public void Write(DocumentText text, Stream stream)
    {
        // Disposing the GZip stream at method end writes its trailer, while the caller's stream
        // stays open.
        using var gzip = new GZipStream(stream, CompressionLevel.Optimal, leaveOpen: true);
        JsonSerializer.Serialize(gzip, new Envelope(FormatVersion, text), Options);
    }

    public DocumentText Read(Stream stream)
    {
        using var gzip = new GZipStream(stream, CompressionMode.Decompress, leaveOpen: true);
        var e = JsonSerializer.Deserialize<Envelope>(gzip, Options);
        // A JSON null envelope or a wrong version reports the version. A matching version with no
        // text gets its own message.
        return e?.Version == FormatVersion
            ? e.Text ?? throw new InvalidDataException("DocumentText is missing.")
            : throw new InvalidDataException($"DocumentText format version {e?.Version} is not {FormatVersion}.");
    }
}
