/*
 * Registers with Orleans a converter for OperationCancelledResponse, with all behaviour coming
 * from JsonConverterBase.
 */
using Orleans;
using Orleans.Serialization;

namespace Lornetec.CompareRunner.Messages;

[RegisterConverter]
public sealed class OperationCancelledResponseConverter : JsonConverterBase<OperationCancelledResponse> {}
