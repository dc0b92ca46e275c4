/*
 * Defines the JSON data model for a comparison report: token lists per document or per view,
 * change operations with optional sub-operations and move parts, and comment metadata.
 * System.Text.Json maps each property to its camel-case key through JsonPropertyName. The Has*
 * flags on ReportToken are computed at run time and are not serialized. Token references in
 * operations, sub-operations and move parts go through ReportTokenIdConverter, so they can arrive
 * either as a bare string or as an object holding original and modified ids.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Lornetec.ComparisonData.Reporting.Model
{
    /// <summary>
    /// Holds one token list per document view. The constructor fills all three with empty lists, so
    /// a report that omits one of these keys still yields an empty list instead of null.
    /// </summary>
    public sealed class ByDocumentContext
    {
        [JsonPropertyName("original")]
        public List<ReportToken> Original { get; set; }

        [JsonPropertyName("modified")]
        public List<ReportToken> Modified { get; set; }

        [JsonPropertyName("inline")]
        public List<ReportToken> Inline { get; set; }

        public ByDocumentContext()
        {
            Original = new List<ReportToken>();
            Modified = new List<ReportToken>();
            Inline = new List<ReportToken>();
        }
    }

    /// <summary>
    /// Pairs side-by-side and inline views for any element type. Both lists start empty for the
    /// same reason as in ByDocumentContext.
    /// </summary>
    public sealed class ByComparisonContext<T>
    {
        [JsonPropertyName("sideBySide")]
        public List<T> SideBySide { get; set; }

        [JsonPropertyName("inline")]
        public List<T> Inline { get; set; }

        public ByComparisonContext()
        {
            SideBySide = new List<T>();
            Inline = new List<T>();
        }
    }

    /// <summary>
    /// Only Id and Kind get defaults. All other fields stay null unless the JSON supplies them, so
    /// a missing key can be told apart from an empty or zero value.
    /// </summary>
    public sealed class ReportToken
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("kind")]
        public string Kind { get; set; }

        /// <summary>
        /// Checks for null, not for emptiness. An empty "regions" array still counts as having
        /// regions.
        /// </summary>
        [JsonIgnore]
        public bool HasRegions => Regions != null;

        [JsonPropertyName("value")]
        public string Value { get; set; }

        [JsonIgnore]
        public bool HasValue => Value != null;

        /// <summary>
        /// Left null by the constructor, which is what lets HasRegions report whether the key was
        /// present.
        /// </summary>
        [JsonPropertyName("regions")]
        public List<ReportRegion> Regions { get; set; }

        [JsonPropertyName("childTokenIds")]
        public List<string> ChildTokenIds { get; set; }

        [JsonIgnore]
        public bool HasChildTokenIds => ChildTokenIds != null;

        /// <summary>
        /// Kept as a raw JsonElement, so the address passes through in whatever JSON shape it has
        /// without being mapped to a type.
        /// </summary>
        [JsonPropertyName("address")]
        public JsonElement? Address { get; set; }

        /// <summary>
        /// True only when an element is present and is neither a JSON null nor undefined. For
        /// example, "address": {} counts, but "address": null does not.
        /// </summary>
        [JsonIgnore]
        public bool HasAddress => Address.HasValue &&
                                  Address.Value.ValueKind != JsonValueKind.Null &&
                                  Address.Value.ValueKind != JsonValueKind.Undefined;

        [JsonPropertyName("font")]
        public string Font { get; set; }

        [JsonPropertyName("label")]
        public string Label { get; set; }

        [JsonPropertyName("link")]
        public string Link { get; set; }

        [JsonPropertyName("commentId")]
        public string CommentId { get; set; }

        [JsonPropertyName("noteId")]
        public string NoteId { get; set; }

        [JsonPropertyName("pageNumber")]
        public int? PageNumber { get; set; }

        [JsonPropertyName("pageCount")]
        public int? PageCount { get; set; }

        [JsonPropertyName("gridSpan")]
        public int? GridSpan { get; set; }

        [JsonPropertyName("vMerge")]
        public string VMerge { get; set; }

        [JsonPropertyName("columnIndex")]
        public int? ColumnIndex { get; set; }

        [JsonPropertyName("isContentControl")]
        public bool? IsContentControl { get; set; }

        [JsonPropertyName("isPlaceholder")]
        public bool? IsPlaceholder { get; set; }

        /// <summary>
        /// Empty strings here mean consumers reading Id or Kind never see null, even when the JSON
        /// omits these keys.
        /// </summary>
        public ReportToken()
        {
            Id = string.Empty;
            Kind = string.Empty;
        }
    }

    public sealed class ReportRegion
    {
        [JsonPropertyName("pageIndex")]
        public int? PageIndex { get; set; }
    }

    /// <summary>
    /// Shares IOperationLike with ReportSubOperation, so both kinds can be handled through the same
    /// interface.
    /// </summary>
    public sealed class ReportOperation : IOperationLike
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("kind")]
        public string Kind { get; set; }

        [JsonPropertyName("moveId")]
        public string MoveId { get; set; }

        /// <summary>
        /// Deserialized by ReportTokenIdConverter, because the type carries that converter
        /// attribute.
        /// </summary>
        [JsonPropertyName("tokenId")]
        public ReportTokenId TokenId { get; set; }

        [JsonPropertyName("part")]
        public ReportPartDetails Part { get; set; }

        [JsonPropertyName("subOperations")]
        public List<ReportSubOperation> SubOperations { get; set; }

        public ReportOperation()
        {
            Id = string.Empty;
            Kind = string.Empty;
        }
    }

    public sealed class ReportPartDetails
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("kind")]
        public string Kind { get; set; }

        /// <summary>
        /// Sets only Kind; Id stays null when absent from the JSON.
        /// </summary>
        public ReportPartDetails()
        {
            Kind = string.Empty;
        }
    }

    /// <summary>
    /// Either RawString is set, when the JSON held a plain string, or Original and/or Modified are
    /// set, when it held an object.
    /// </summary>
    [JsonConverter(typeof(ReportTokenIdConverter))]
    public sealed class ReportTokenId
    {
        public string Original { get; set; }

        public string Modified { get; set; }

        public string RawString { get; set; }
    }

    public sealed class ReportMoveOperationDetails
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("parts")]
        public List<ReportMovePart> Parts { get; set; }

        /// <summary>
        /// Parts starts as an empty list so a move without a "parts" key can be iterated directly.
        /// </summary>
        public ReportMoveOperationDetails()
        {
            Id = string.Empty;
            Parts = new List<ReportMovePart>();
        }
    }

    public sealed class ReportMovePart
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("tokenId")]
        public ReportTokenId TokenId { get; set; }

        [JsonPropertyName("subOperations")]
        public List<ReportSubOperation> SubOperations { get; set; }

        public ReportMovePart()
        {
            Id = string.Empty;
            SubOperations = new List<ReportSubOperation>();
        }
    }

    public sealed class ReportSubOperation : IOperationLike
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("kind")]
        public string Kind { get; set; }

        [JsonPropertyName("tokenId")]
        public ReportTokenId TokenId { get; set; }

        public ReportSubOperation()
        {
            Id = string.Empty;
            Kind = string.Empty;
        }
    }

    public sealed class ReportCommentDetails
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("date")]
        public string Date { get; set; }

        [JsonPropertyName("author")]
        public string Author { get; set; }

        [JsonPropertyName("initials")]
        public string Initials { get; set; }

        [JsonPropertyName("threadRootId")]
        public string ThreadRootId { get; set; }

        [JsonPropertyName("resolved")]
        public bool? Resolved { get; set; }

        /// <summary>
        /// Unlike the operation types, this is a plain string and does not go through
        /// ReportTokenIdConverter.
        /// </summary>
        [JsonPropertyName("tokenId")]
        public string TokenId { get; set; }

        [JsonPropertyName("subOperations")]
        public List<ReportSubOperation> SubOperations { get; set; }

        public ReportCommentDetails()
        {
            Id = string.Empty;
            SubOperations = new List<ReportSubOperation>();
        }
    }

    /// <summary>
    /// Accepts several JSON shapes for a token id. Read returns null for JSON null and for
    /// unsupported tokens instead of throwing.
    /// </summary>
    public sealed class ReportTokenIdConverter : JsonConverter<ReportTokenId>
    {
        public override ReportTokenId Read(ref Utf8JsonReader reader, System.Type typeToConvert, JsonSerializerOptions options)
        {
            switch (reader.TokenType)
            {
                case JsonTokenType.String:
                    // A bare string such as "t12" becomes an id with only RawString set; Original
                    // and Modified stay null.
                    return new ReportTokenId { RawString = reader.GetString() };

                case JsonTokenType.StartObject:
                    var result = new ReportTokenId();
                    // Reads tokens until the matching EndObject, picking out the two known
                    // property names.
                    while (reader.Read())
                    {
                        if (reader.TokenType == JsonTokenType.EndObject)
                        {
                            break;
                        }

                        if (reader.TokenType == JsonTokenType.PropertyName)
                        {
                            string propertyName = reader.GetString();
                            // Advances from the property name to its value. A value that is not a
                            // string, for example a number, is stored as null.
                            reader.Read();
                            string value = reader.TokenType == JsonTokenType.String ? reader.GetString() : null;
                            // Property names are compared with exact, case-sensitive matching, and
                            // other names are ignored.
                            if (propertyName == "original")
                            {
                                result.Original = value;
                            }
                            else if (propertyName == "modified")
                            {
                                result.Modified = value;
                            }
                        }
                    }
                    return result;

                case JsonTokenType.Null:
                    return null;

                default:
                    // For numbers, booleans or arrays, Skip consumes the whole value so the reader
                    // is positioned correctly for the next property.
                    reader.Skip();
                    return null;
            }
        }

        /// <summary>
        /// Always writes an object and includes each field only when it is non-null. For example,
        /// Original="a" with Modified null is written as {"original":"a"}.
        /// </summary>
        public override void Write(Utf8JsonWriter writer, ReportTokenId value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            if (value.Original != null)
            {
                writer.WriteString("original", value.Original);
            }
            if (value.Modified != null)
            {
                writer.WriteString("modified", value.Modified);
            }
            writer.WriteEndObject();
        }
    }
}
