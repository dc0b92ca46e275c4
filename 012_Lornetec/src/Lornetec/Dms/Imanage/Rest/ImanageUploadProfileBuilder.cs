/*
 * Builds the JSON body for a document upload and chooses document type codes. The profile builder
 * falls back to MapExtensionToType when no type is given, and ResolveVersionType decides whether
 * an existing type carries over to a new version, returning null otherwise.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;

namespace Lornetec.Dms.Imanage.Rest;

using Lornetec.Dms.Imanage.Config;
using Lornetec.Dms.Imanage.Models;

internal static class ImanageUploadProfileBuilder
{
    public static string BuildMinimalProfileJson(string localFilePath, string name, string extension, string type = null)
    {
        // A missing path gives a size of 0 and leaves out both date fields instead of throwing.
        var file = File.Exists(localFilePath) ? new FileInfo(localFilePath) : null;

        var profile = new JObject
        {
            ["name"] = name,
            ["extension"] = extension,
            ["type"] = string.IsNullOrWhiteSpace(type) ? MapExtensionToType(extension) : type,
            ["size"] = file?.Length ?? 0L
        };

        if (file != null) {
            profile["file_create_date"] = file.CreationTimeUtc.ToString("o");
            profile["file_edit_date"] = file.LastWriteTimeUtc.ToString("o");
        }

        var root = new JObject
        {
            ["warnings_for_required_and_disabled_fields"] = true,
            ["doc_profile"] = profile
        };

        return root.ToString(Newtonsoft.Json.Formatting.None);
    }

    public static string ResolveVersionType(string? existingType, string? existingExtension, string newExtension)
    {
        if (string.IsNullOrWhiteSpace(existingType) || existingExtension == null)
            return null;

        // Leading dots and letter case are ignored, so an existing ".DOCX" matches a new "docx"
        // and keeps its type.
        if (!string.Equals(
                existingExtension.TrimStart('.'),
                newExtension.TrimStart('.'),
                StringComparison.OrdinalIgnoreCase))
            return null;

        return existingType;
    }

    public static string MapExtensionToType(string ext) {
        // The comparison ignores case but expects no leading dot: "pdf" gives ACROBAT, while
        // ".pdf" or any unlisted extension gives OTHER.
        return ext.ToUpperInvariant() switch {
            "PDF"  => "ACROBAT",
            "DOC"  => "WORD",
            "DOCX" => "WORDX",
            "XLS"  => "EXCEL",
            "XLSX" => "EXCELX",
            "PPT"  => "PPT",
            "PPTX" => "PPTX",
            "TXT"  => "TEXT",
            "MSG"  => "EMAIL",
            "ZIP"  => "ZIP",
            _      => "OTHER"
        };
    }
}
