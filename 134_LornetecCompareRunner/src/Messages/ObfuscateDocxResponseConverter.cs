using Orleans;
using Orleans.Serialization;

namespace Lornetec.CompareRunner.Messages;

[RegisterConverter]
public sealed class ObfuscateDocxResponseConverter : JsonConverterBase<ObfuscateDocxResponse> {}
