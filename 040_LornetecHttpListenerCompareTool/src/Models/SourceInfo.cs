using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.HttpListener.CompareTool.Models;

/// <summary>
/// Source information for API requests
/// </summary>
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record SourceInfo(string Name, string Version);
