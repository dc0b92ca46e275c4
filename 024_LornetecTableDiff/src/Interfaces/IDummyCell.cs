/*
 * A cell that refers to another cell through Origin; comparison ignores it.
 */
namespace Lornetec.TableDiff.Interfaces;

public interface IDummyCell : ICell
{
    ICell Origin { get; }
}
