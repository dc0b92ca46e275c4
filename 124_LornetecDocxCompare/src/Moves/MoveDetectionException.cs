/*
 * Signals move-detection failures, such as a diff atom with no determinable side.
 */
namespace Lornetec.Docx.Compare.Moves;

public class MoveDetectionException : Exception
{
    public MoveDetectionException()
    {
    }

    public MoveDetectionException(string msg) : base(msg)
    {
    }
}
