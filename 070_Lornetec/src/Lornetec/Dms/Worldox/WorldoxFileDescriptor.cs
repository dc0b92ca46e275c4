/*
 * Identifies a file picked from Worldox by its path and reuses the local-file behaviour.
 */
using Lornetec.Dms.Local;

namespace Lornetec.Dms.Worldox;

public record WorldoxFileDescriptor(string ResourcePath) : LocalInputFile(ResourcePath);
