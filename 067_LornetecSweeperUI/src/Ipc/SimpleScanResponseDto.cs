using System;
using Newtonsoft.Json;

namespace Lornetec.Sweeper.UI.Ipc;

/// <summary>
/// UI → host answer to <see cref="SimpleScanRequestDto"/>: how the
/// modal scan ended.
/// </summary>
[Serializable]
[JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
internal sealed record SimpleScanResponseDto(SimpleScanStatus Status);
