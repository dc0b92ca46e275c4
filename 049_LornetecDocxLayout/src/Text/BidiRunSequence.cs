/*
 * Holds one isolating run sequence: its indices, level, sos and eos.
 */
namespace Lornetec.Docx.Layout.Text;

internal sealed class BidiRunSequence
{
    public required int[] Indices;
    public required byte Level;
    public required BidiClass Sos;
    public required BidiClass Eos;
}
