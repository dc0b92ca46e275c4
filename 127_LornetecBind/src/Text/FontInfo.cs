/*
 * Immutable record pairing a numeric font Id with a name and embedded flag.
 */
namespace Lornetec.Bind.Text;

public sealed record FontInfo(ushort Id, string Name, bool Embedded);
