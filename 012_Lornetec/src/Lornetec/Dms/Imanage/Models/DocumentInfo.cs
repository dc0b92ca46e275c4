using System;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Dms.Imanage.Models
{
    /// <summary>
    /// Represents document information.
    /// </summary>
    [Serializable]
    [JsonObject(NamingStrategyType = typeof(SnakeCaseNamingStrategy))]
    internal sealed class DocumentInfo : IImanageDocumentInfo
    {
        /// <summary>
        /// Gets the access permissions.
        /// </summary>
        public required string Access { get; init; }

        /// <summary>
        /// Gets the author description.
        /// </summary>
        public required string AuthorDescription { get; init; }

        /// <summary>
        /// Gets the activity date.
        /// </summary>
        public required DateTime ActivityDate { get; init; }

        /// <summary>
        /// Gets the author.
        /// </summary>
        public required string Author { get; init; }

        /// <summary>
        /// Gets the author information.
        /// </summary>
        public required AuthorInfo AuthorInfo { get; init; }

        /// <summary>
        /// Gets whether the document is checked out.
        /// </summary>
        public required bool CheckedOut { get; init; }

        /// <summary>
        /// Gets the checksum.
        /// </summary>
        public required string Checksum { get; init; }

        /// <summary>
        /// Gets the class.
        /// </summary>
        public required string Class { get; init; }

        /// <summary>
        /// Gets the custom data.
        /// </summary>
        public string? Custom1 { get; init; }

        /// <summary>
        /// Gets the custom data.
        /// </summary>
        public string? Custom2 { get; init; }

        /// <summary>
        /// Gets the class description.
        /// </summary>
        public required string ClassDescription { get; init; }

        /// <summary>
        /// Gets the coauthoring file size limit.
        /// </summary>
        public required long CoauthoringFileSizeLimit { get; init; }

        /// <summary>
        /// Gets whether there is a coauthoring file size warning.
        /// </summary>
        public required bool CoauthoringFileSizeWarning { get; init; }

        /// <summary>
        /// Gets the content type.
        /// </summary>
        public required string ContentType { get; init; }

        /// <summary>
        /// Gets the creation date.
        /// </summary>
        public required DateTime CreateDate { get; init; }

        /// <summary>
        /// Gets the profile creation date.
        /// </summary>
        public required DateTime CreateProfileDate { get; init; }

        /// <summary>
        /// Gets the database identifier.
        /// </summary>
        public required string Database { get; init; }

        /// <summary>
        /// Gets the default security setting.
        /// </summary>
        public required string DefaultSecurity { get; init; }

        /// <summary>
        /// Gets the document number.
        /// </summary>
        public required int DocumentNumber { get; init; }

        /// <summary>
        /// Gets the edit date.
        /// </summary>
        public required DateTime EditDate { get; init; }

        /// <summary>
        /// Gets the profile edit date.
        /// </summary>
        public required DateTime EditProfileDate { get; init; }

        /// <summary>
        /// Gets whether this is an email.
        /// </summary>
        public required bool EmailType { get; init; }

        /// <summary>
        /// Gets the file extension.
        /// </summary>
        public required string Extension { get; init; }

        /// <summary>
        /// Gets whether the document is external.
        /// </summary>
        public required bool External { get; init; }

        /// <summary>
        /// Gets whether to treat external as normal.
        /// </summary>
        public required bool ExternalAsNormal { get; init; }

        /// <summary>
        /// Gets the file creation date.
        /// </summary>
        public required DateTime FileCreateDate { get; init; }

        /// <summary>
        /// Gets the file edit date.
        /// </summary>
        public required DateTime FileEditDate { get; init; }

        /// <summary>
        /// Gets whether the document is HIPAA protected.
        /// </summary>
        public required bool Hipaa { get; init; }

        /// <summary>
        /// Gets the document ID.
        /// </summary>
        public required string Id { get; init; }

        /// <summary>
        /// Gets whether the document is in use.
        /// </summary>
        public required bool InUse { get; init; }

        /// <summary>
        /// Gets whether the document is indexable.
        /// </summary>
        public required bool Indexable { get; init; }

        /// <summary>
        /// Gets whether the document is checked out.
        /// </summary>
        public required bool IsCheckedOut { get; init; }

        /// <summary>
        /// Gets whether the document is declared.
        /// </summary>
        public required bool IsDeclared { get; init; }

        /// <summary>
        /// Gets whether the document is external.
        /// </summary>
        public required bool IsExternal { get; init; }

        /// <summary>
        /// Gets whether the document is external as normal.
        /// </summary>
        public required bool IsExternalAsNormal { get; init; }

        /// <summary>
        /// Gets whether the document is HIPAA protected.
        /// </summary>
        public required bool IsHipaa { get; init; }

        /// <summary>
        /// Gets whether the document is in use.
        /// </summary>
        public required bool IsInUse { get; init; }

        /// <summary>
        /// Gets whether the document is restorable.
        /// </summary>
        public required bool IsRestorable { get; init; }

        /// <summary>
        /// Gets the IWL.
        /// </summary>
        public required string Iwl { get; init; }

        /// <summary>
        /// Gets the last user.
        /// </summary>
        public required string LastUser { get; init; }

        /// <summary>
        /// Gets the last user description.
        /// </summary>
        public required string LastUserDescription { get; init; }

        /// <summary>
        /// Gets the last user information.
        /// </summary>
        public required LastUserInfo LastUserInfo { get; init; }

        /// <summary>
        /// Gets the document name.
        /// </summary>
        public required string Name { get; init; }

        /// <summary>
        /// Gets the operator.
        /// </summary>
        public required string Operator { get; init; }

        /// <summary>
        /// Gets the operator description.
        /// </summary>
        public required string OperatorDescription { get; init; }

        /// <summary>
        /// Gets the operator information.
        /// </summary>
        public required OperatorInfo OperatorInfo { get; init; }

        /// <summary>
        /// Gets whether the document is restorable.
        /// </summary>
        public required bool Restorable { get; init; }

        /// <summary>
        /// Gets the retain days.
        /// </summary>
        public required int RetainDays { get; init; }

        /// <summary>
        /// Gets the file size.
        /// </summary>
        public required long Size { get; init; }

        /// <summary>
        /// Gets the system edit date.
        /// </summary>
        public required DateTime SystemEditDate { get; init; }

        /// <summary>
        /// Gets the document type.
        /// </summary>
        public required string Type { get; init; }

        /// <summary>
        /// Gets the type description.
        /// </summary>
        public required string TypeDescription { get; init; }

        /// <summary>
        /// Gets the version number.
        /// </summary>
        public required int Version { get; init; }

        /// <summary>
        /// Gets the WOPI file size limit.
        /// </summary>
        public required long WopiFileSizeLimit { get; init; }

        /// <summary>
        /// Gets whether there is a WOPI file size warning.
        /// </summary>
        public required bool WopiFileSizeWarning { get; init; }

        /// <summary>
        /// Gets the workspace ID.
        /// </summary>
        public required string WorkspaceId { get; init; }

        /// <summary>
        /// Gets the workspace name.
        /// </summary>
        public required string WorkspaceName { get; init; }

        /// <summary>
        /// Gets the WS type.
        /// </summary>
        public required string Wstype { get; init; }

        /// <summary>
        /// Gets whether the document is related.
        /// </summary>
        public required bool IsRelated { get; init; }

        /// <summary>
        /// Gets whether the document is related.
        /// </summary>
        public required bool Related { get; init; }
    }
}
