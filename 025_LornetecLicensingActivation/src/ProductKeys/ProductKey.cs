/*
 * Pairs a key string with where it came from; as a record it compares both fields by value.
 */
namespace Lornetec.Licensing.Activation.ProductKeys;

public sealed record ProductKey(ProductKeyOrigin Origin, string Value);
