/*
 * Holds one document version's metadata, read from and written to JSON through Newtonsoft, whose
 * snake_case naming strategy maps each PascalCase property to a key such as "document_number" or
 * "wopi_file_size_limit". Every property is required and init-only, so code building an instance
 * by hand must set all of them in one object initializer, and nothing can change them afterwards.
 */
using System;
using System.Xml.Schema;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

#nullable enable

namespace Lornetec.Dms.Imanage.Models;

[Serializable]
[JsonObject(NamingStrategyType = typeof(SnakeCaseNamingStrategy))]
public class ImanageVersionInfo
{
    public required string AuthorDescription { get; init; }
    public required string Author { get; init; }
    public required bool CheckedOut { get; init; }
    public required string Checksum { get; init; }
    /// <summary>
    /// The explicit name fixes this key as "class" rather than leaving it to the naming strategy;
    /// it shares this pattern with Operator.
    /// </summary>
    [JsonProperty("class")]
    public required string Class { get; init; }
    public required string Comment { get; init; }
    public required string ContentType { get; init; }
    /// <summary>
    /// The dates are kept as strings and never parsed here, so their format stays exactly as
    /// received, and callers that compare or sort them must parse them first.
    /// </summary>
    public required string CreateDate { get; init; }
    public required string CreateProfileDate { get; init; }
    public required string Database { get; init; }
    public required string DefaultSecurity { get; init; }
    public required int DocumentNumber { get; init; }
    public required string EditDate { get; init; }
    public required string EditProfileDate { get; init; }
    public required bool EmailType { get; init; }
    public required string Extension { get; init; }
    public required bool External { get; init; }
    public required string FileCreateDate { get; init; }
    public required string FileEditDate { get; init; }
    public required bool Hipaa { get; init; }
    public required string Id { get; init; }
    public required bool InUse { get; init; }
    public required bool Indexable { get; init; }
    /// <summary>
    /// This flag and CheckedOut bind to separate keys, "is_checked_out" and "checked_out", and
    /// nothing here makes them agree; the other Is-prefixed flags and their unprefixed twins work
    /// the same way.
    /// </summary>
    public required bool IsCheckedOut { get; init; }
    public required bool IsDeclared { get; init; }
    public required bool IsExternal { get; init; }
    public required bool IsHipaa { get; init; }
    public required bool IsInUse { get; init; }
    public required bool IsRestorable { get; init; }
    public required string Iwl { get; init; }
    public required string LastUser { get; init; }
    public required string LastUserDescription { get; init; }
    public required string Name { get; init; }
    [JsonProperty("operator")]
    public required string Operator { get; init; }
    public required string OperatorDescription { get; init; }
    public required bool Restorable { get; init; }
    public required int Size { get; init; }
    public required string SystemEditDate { get; init; }
    public required string Type { get; init; }
    public required int Version { get; init; }
    public required int WopiFileSizeLimit { get; init; }
    public required bool WopiFileSizeWarning { get; init; }
    public required string WsType { get; init; }
    public required bool IsRelated { get; init; }
    public required bool Related { get; init; }
}
