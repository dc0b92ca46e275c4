/*
 * Lets callers close an object through one method, whatever its concrete type.
 */
namespace Lornetec.CompareTool.CustomControls;

public interface ICloseable
{
    void Close();
}
