using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lornetec.Dms.Imanage.Models;
using Newtonsoft.Json.Linq;

#nullable enable

namespace Lornetec.Dms.Imanage.Rest
{
    /// <summary>Reads a document profile object of a REST reply.</summary>
    internal static class ImanageDocumentInfo
    {
        public static IImanageDocumentInfo? Parse(JObject? profile) => profile?.ToObject<DocumentInfo>();
    }

    /// <summary>Reads a document class object of a REST reply.</summary>
    internal static class ImanageClassInfo
    {
        public static DocumentClassInfo Parse(JObject item)
        {
            IReadOnlyList<string> required = item["required_fields"] is JArray fields
                ? fields.Select(f => f.ToString()).ToArray()
                : DocumentClassInfo.NoFields;

            return new DocumentClassInfo(
                (string?)item["id"] ?? "",
                (string?)item["description"] ?? "",
                item["subclass_required"]?.Type == JTokenType.Boolean && (bool)item["subclass_required"]!,
                required);
        }
    }

    /// <summary>Reads a workspace object of a REST reply.</summary>
    internal static class ImanageWorkspaceInfo
    {
        public static WorkspaceInfo Parse(JObject item)
        {
            WorkspaceInfo workspace = item.ToObject<WorkspaceInfo>() ?? new WorkspaceInfo();

            // Every plain field is kept in Custom, so callers can read attributes the class does
            // not name (wstype among them).
            workspace.Custom = item.Properties()
                .Where(p => p.Value is JValue)
                .ToDictionary(p => p.Name, p => ((JValue)p.Value).Value!, StringComparer.OrdinalIgnoreCase);

            workspace.EditDate = item["edit_date"] is JValue { Value: { } raw }
                ? raw switch
                {
                    DateTime dt => new DateTimeOffset(DateTime.SpecifyKind(dt, dt.Kind == DateTimeKind.Unspecified ? DateTimeKind.Utc : dt.Kind)),
                    DateTimeOffset dto => dto,
                    string text when DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out DateTimeOffset parsed) => parsed,
                    _ => null
                }
                : null;

            return workspace;
        }
    }

    /// <summary>Reads a workspace or folder child object of a REST reply.</summary>
    internal static class ImanageWorkspaceChildInfo
    {
        /// <summary>Fields asked for when listing sub-folders.</summary>
        public const string SubFolderFields = "id,name,wstype,folder_type";

        /// <summary>Fields asked for when listing a folder's documents.</summary>
        public const string DocumentFields = "id,name,wstype,folder_type,document_number,version,extension";

        public static WorkspaceChildInfo? Parse(JObject item)
        {
            string? id = (string?)item["id"];
            return string.IsNullOrEmpty(id)
                ? null
                : new WorkspaceChildInfo
                {
                    Id = id,
                    Name = (string?)item["name"] ?? "",
                    WsType = (string?)item["wstype"],
                    FolderType = (string?)item["folder_type"]
                };
        }
    }

    /// <summary>Tells the kinds of entry a library listing holds apart.</summary>
    internal static class DocumentLibraryEntries
    {
        public static bool IsDocument(string? wsType) =>
            string.Equals(wsType, "document", StringComparison.OrdinalIgnoreCase);

        /// <summary>Workspaces, folders, tabs and the like: everything but documents.</summary>
        public static bool IsBrowsable(string? wsType) => !string.IsNullOrEmpty(wsType) && !IsDocument(wsType);
    }

    internal static class ImanageRestModelExtensions
    {
        extension(WorkspaceInfo workspace)
        {
            /// <summary>The workspace's wstype ("workspace", "matter", "folder" ...), from its fields.</summary>
            public string? WsType =>
                workspace.Custom.TryGetValue("wstype", out object? value) ? Convert.ToString(value, CultureInfo.InvariantCulture) : null;
        }

        extension(ImanageVersionInfo)
        {
            /// <summary>Reads one version object of a versions reply.</summary>
            public static ImanageVersionInfo? Parse(JObject item) => item.ToObject<ImanageVersionInfo>();
        }
    }
}
