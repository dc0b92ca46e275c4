/*
 * Record carrying an id, an integer index and a JSON payload string.
 */
namespace Lornetec.Bind.Engine.Matter;

public sealed record MatterRecordRow(string Id, int Idx, string Json);
