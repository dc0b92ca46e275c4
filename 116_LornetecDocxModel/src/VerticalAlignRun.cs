/*
 * Lists the vertical positions of a run: baseline, superscript or subscript.
 */
namespace Lornetec.Docx.Model;

public enum VerticalAlignRun
{
    Baseline,
    Superscript,
    Subscript
}
