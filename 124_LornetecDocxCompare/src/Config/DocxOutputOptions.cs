using System.Text.Json.Serialization;
using Lornetec.Json;
using Lornetec.Utilities.NetStandard.Files;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Docx.Compare.Config;

/// <summary>
/// Defines configuration options that are used when creating merge output (OOXML).
/// </summary>
[Serializable]
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
#pragma warning disable  CS0693
#pragma warning disable CS1591
#if !NETFRAMEWORK && !NETCOREAPP
#pragma warning restore CS1591
#endif
public sealed record DocxOutputOptions
{
    public FilePath RevisionFilePath { get; init; }

    /// <summary>
    /// Indicates whether to run validation on output document on create.
    ///
    /// Validates against OpenXML schema, as well as against reconstructing OPC Document tree internally.
    /// </summary>
    public bool RunValidation { get; init; } = true;

    public static DocxOutputOptions Default => new();
}

#pragma warning restore CS0693
#pragma warning restore CS1591
