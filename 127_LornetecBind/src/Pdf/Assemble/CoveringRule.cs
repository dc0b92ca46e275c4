/*
 * Two ways to handle covering: shrink the page, or only warn.
 */
namespace Lornetec.Bind.Pdf.Assemble;

public enum CoveringRule
{
    ShrinkPage = 0,
    Warn = 1,
}
