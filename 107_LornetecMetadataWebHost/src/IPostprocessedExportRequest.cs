/*
 * Gathers the inputs of one export call. These are the export names and handles as string lists,
 * an EMetadataExporterKind, and optional bookmark, bundle, page-number and index choices. The call
 * also takes a password resolver, email and DMS option objects, and a MIP removal flag.
 */
using Newtonsoft.Json;

using System.Collections.Generic;

namespace Lornetec.Metadata.WebHost
{
    /// <summary>
    /// Unlike the settings in IMetadataSchemaState, the options here are nullable bool or enum
    /// types. With NullValueHandling.Ignore, an option left null is omitted from the JSON and stays
    /// distinct from an explicit value. For example, IncludeIndex set to false writes includeIndex:
    /// false, while null writes no key at all. Exporter is a non-nullable enum and is always
    /// written.
    /// </summary>
    public interface IPostprocessedExportRequest
    {
        //	"exportNames": string[],
	[JsonProperty("exportNames", NullValueHandling = NullValueHandling.Ignore)]
	List<string> ExportNames { get; set; }
	//	"exporter": "EMetadataExporterKind",
	[JsonProperty("exporter", NullValueHandling = NullValueHandling.Ignore)]
	EMetadataExporterKind Exporter { get; set; }
	//	"handles": string[],
	[JsonProperty("handles", NullValueHandling = NullValueHandling.Ignore)]
	List<string> Handles { get; set; }
	//	"includeBookmarks": boolean,
	[JsonProperty("includeBookmarks", NullValueHandling = NullValueHandling.Ignore)]
	bool ? IncludeBookmarks { get; set; }
	//	"bundle": "EMetadataBundleKind",
	[JsonProperty("bundle", NullValueHandling = NullValueHandling.Ignore)]
	EMetadataBundleKind ? Bundle { get; set; }
	//	"includePageNumbers": boolean,
	[JsonProperty("includePageNumbers", NullValueHandling = NullValueHandling.Ignore)]
	bool ? IncludePageNumbers { get; set; }
	//	"pageNumberPosition": "EPageNumberPosition",
	[JsonProperty("pageNumberPosition", NullValueHandling = NullValueHandling.Ignore)]
	EPageNumberPosition ? PageNumberPosition { get; set; }
	//	"pageNumberFormat": string,
	[JsonProperty("pageNumberFormat", NullValueHandling = NullValueHandling.Ignore)]
	string ? PageNumberFormat { get; set; }
	//	"includeIndex": boolean,
	[JsonProperty("includeIndex", NullValueHandling = NullValueHandling.Ignore)]
	bool ? IncludeIndex { get; set; }
	//	"passwords": IPasswordResolver,
	[JsonProperty("passwords", NullValueHandling = NullValueHandling.Ignore)]
	IPasswordResolverDto ? Passwords { get; set; }
	//	"email": IEmailExportOptions,
	[JsonProperty("email", NullValueHandling = NullValueHandling.Ignore)]
	IEmailExportOptions ? Email { get; set; }
	//	"dms": IDmsExportOptions,
	[JsonProperty("dms", NullValueHandling = NullValueHandling.Ignore)]
	IDmsExportOptions ? Dms { get; set; }
	//	"confirmMipRemoval": boolean
	[JsonProperty("confirmMipRemoval", NullValueHandling = NullValueHandling.Ignore)]
	bool ? ConfirmMipRemoval { get; set; }
}
}
