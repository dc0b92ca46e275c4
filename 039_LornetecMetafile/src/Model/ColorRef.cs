/*
 * Reads red from the low byte, then green, blue, and flags above.
 */
namespace Lornetec.Metafile.Model;

internal readonly record struct ColorRef(uint Value)
{
    public byte R => (byte)Value;
    public byte G => (byte)(Value >> 8);
    public byte B => (byte)(Value >> 16);
    public byte Flags => (byte)(Value >> 24);
}
