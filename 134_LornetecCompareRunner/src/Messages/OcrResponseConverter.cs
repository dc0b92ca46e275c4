/*
 * Registers with Orleans a converter for OcrResponse, adding no members beyond JsonConverterBase.
 */
using Orleans;
using Orleans.Serialization;

namespace Lornetec.CompareRunner.Messages;

[RegisterConverter]
public sealed class OcrResponseConverter : JsonConverterBase<OcrResponse> {}
