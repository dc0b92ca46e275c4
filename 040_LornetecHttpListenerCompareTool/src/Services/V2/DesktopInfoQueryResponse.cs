/*
 * Data shapes describing the desktop application: its version, channel, locale and capabilities,
 * plus a structured capability set whose validation limits hold file size and text length bounds.
 * None of these types enforce anything; they only carry values and defaults.
 */
using System;
using System.Collections.Generic;

namespace Lornetec.HttpListener.CompareTool.Services.V2;

public class DesktopInfoQueryResponse
{
    public string Version { get; set; } = "";
    public string Channel { get; set; } = "";
    public string ProtocolVersion { get; set; } = "";
    /// <summary>
    /// Typed as object so any shape can be assigned; it starts as an empty string array.
    /// </summary>
    public object Capabilities { get; set; } = Array.Empty<string>();
    public string Locale { get; set; } = "";
    public bool McpEnabled { get; set; }
}

public class StructuredDesktopCapabilities
{
    public List<string> ComparisonTypes { get; set; } = new();
    public List<string> Features { get; set; } = new();
    public List<string> DmsIntegrations { get; set; } = new();
    public Dictionary<string, string[]> FormatComparisonMatrix { get; set; } = new();
    public ValidationLimits ValidationLimits { get; set; } = new();
}

public class ValidationLimits
{
    public const long DefaultMaxFileSizeBytes = 52428800; // 50 MB
    
    public long MaxFileSizeBytes { get; set; } = DefaultMaxFileSizeBytes;
    public int MinTextLengthChars { get; set; } = 3;
    public int MaxTextLengthChars { get; set; } = 100000;
}
