/*
 * Lists the length units that a universal measure can be written in.
 */
namespace Lornetec.Docx.Model;

public enum UniversalMeasureUnits
{
    Mm,
    Cm,
    In,
    Pt,
    Pc,
    Pi
}
