namespace Lornetec.Dms.Imanage.Models;

using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

/// <summary>
/// Specific version of an iManage document.
/// </summary>
[Serializable]
[JsonObject(NamingStrategyType = typeof(SnakeCaseNamingStrategy))]
#pragma warning disable SA1649, SA1402, SA1313 // iManage version-info model matches external JSON schema
public class ImanageVersionInfo
{
    /// <summary>
    /// Gets the name of the document author.
    /// </summary>
    public required string AuthorDescription { get; init; }

    /// <summary>
    /// Gets the name of the document author.
    /// </summary>
    public required string Author { get; init; }

    /// <summary>
    /// Gets the value indicating whether the document is checked out.
    /// </summary>
    public required bool CheckedOut { get; init; }

    /// <summary>
    /// Gets the document checksum.
    /// </summary>
    public required string Checksum { get; init; }

    /// <summary>
    /// Gets the document class or category.
    /// </summary>
    [JsonProperty("class")]
    public required string Class { get; init; }

    /// <summary>
    /// Gets the document creation comment.
    /// </summary>
    public required string Comment { get; init; }

    /// <summary>
    /// Gets the document content type.
    /// </summary>
    public required string ContentType { get; init; }

    /// <summary>
    /// Gets the date when the document was created.
    /// </summary>
    public required string CreateDate { get; init; }

    /// <summary>
    /// Gets the date when the profile was created.
    /// </summary>
    public required string CreateProfileDate { get; init; }

    /// <summary>
    /// Gets the database identifier.
    /// </summary>
    public required string Database { get; init; }

    /// <summary>
    /// Gets the ACL identifier that will be applied to the document when it is created/declared.
    /// </summary>
    public required string DefaultSecurity { get; init; }

    /// <summary>
    /// Gets the document number.
    /// </summary>
    public required int DocumentNumber { get; init; }

    /// <summary>
    /// Gets the document last edit date.
    /// </summary>
    public required string EditDate { get; init; }

    /// <summary>
    /// Gets the profile last edit date.
    /// </summary>
    public required string EditProfileDate { get; init; }

    /// <summary>
    /// Gets the value indicating whether the document type is email.
    /// </summary>
    public required bool EmailType { get; init; }

    /// <summary>
    /// Gets the document file extension.
    /// </summary>
    public required string Extension { get; init; }

    /// <summary>
    /// Gets the value indicating whether the document is external.
    /// </summary>
    public required bool External { get; init; }

    /// <summary>
    /// Gets the file creation date.
    /// </summary>
    public required string FileCreateDate { get; init; }

    /// <summary>
    /// Gets the file last edit date.
    /// </summary>
    public required string FileEditDate { get; init; }

    /// <summary>
    /// Gets the value indicating whether the document is HIPAA protected.
    /// </summary>
    public required bool Hipaa { get; init; }

    /// <summary>
    /// Gets the document identifier.
    /// </summary>
    public required string Id { get; init; }

    /// <summary>
    /// Gets the value indicating whether the document is in use.
    /// </summary>
    public required bool InUse { get; init; }

    /// <summary>
    /// Gets the value indicating whether the document is indexable.
    /// </summary>
    public required bool Indexable { get; init; }

    /// <summary>
    /// Gets the value indicating whether the document is checked out.
    /// </summary>
    public required bool IsCheckedOut { get; init; }

    /// <summary>
    /// Gets the value indicating whether the document is declared.
    /// </summary>
    public required bool IsDeclared { get; init; }

    /// <summary>
    /// Gets the value indicating whether the document is external.
    /// </summary>
    public required bool IsExternal { get; init; }

    /// <summary>
    /// Gets the value indicating whether the document is HIPAA protected.
    /// </summary>
    public required bool IsHipaa { get; init; }

    /// <summary>
    /// Gets the value indicating whether the document is in use.
    /// </summary>
    public required bool IsInUse { get; init; }

    /// <summary>
    /// Gets the value indicating whether the document can be restored.
    /// </summary>
    public required bool IsRestorable { get; init; }

    /// <summary>
    /// Gets the indexing workflow.
    /// </summary>
    public required string Iwl { get; init; }

    /// <summary>
    /// Gets the user identifier of the user that performed the last operation on the document.
    /// </summary>
    public required string LastUser { get; init; }

    /// <summary>
    /// Gets the name of the user that performed the last operation on the document.
    /// </summary>
    public required string LastUserDescription { get; init; }

    /// <summary>
    /// Gets the document name.
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// Gets the user identifier of the document owner.
    /// </summary>
    [JsonProperty("operator")]
    public required string Operator { get; init; }

    /// <summary>
    /// Gets the name of the document owner.
    /// </summary>
    public required string OperatorDescription { get; init; }

    /// <summary>
    /// Gets the value indicating whether the document can be restored.
    /// </summary>
    public required bool Restorable { get; init; }

    /// <summary>
    /// Gets the document size.
    /// </summary>
    public required int Size { get; init; }

    /// <summary>
    /// Gets the system edit date.
    /// </summary>
    public required string SystemEditDate { get; init; }

    /// <summary>
    /// Gets the document type filter.
    /// </summary>
    public required string Type { get; init; }

    /// <summary>
    /// Gets the document version number.
    /// </summary>
    public required int Version { get; init; }

    /// <summary>
    /// Gets the WOPI file size limit.
    /// </summary>
    public required int WopiFileSizeLimit { get; init; }

    /// <summary>
    /// Gets the value indicating whether a WOPI file size warning will be shown.
    /// </summary>
    public required bool WopiFileSizeWarning { get; init; }

    /// <summary>
    /// Gets the Worksite document type filter.
    /// </summary>
    public required string WsType { get; init; }

    /// <summary>
    /// Gets a value indicating whether the document is related to another document.
    /// </summary>
    public required bool IsRelated { get; init; }

    /// <summary>
    /// Gets a value indicating whether the document is related to another document.
    /// </summary>
    public required bool Related { get; init; }
}

#pragma warning restore SA1649, SA1402, SA1313
