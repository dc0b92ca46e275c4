/*
 * The two levels, block or run, at which an Sdt occurs.
 */
namespace Lornetec.Docx.Format.Utils;

public enum SdtLevel
{
    Block,
    Run,
}
