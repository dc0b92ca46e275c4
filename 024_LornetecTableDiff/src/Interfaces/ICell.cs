/*
 * Cell contract: grid position, column span, and the text that gets compared.
 */
namespace Lornetec.TableDiff.Interfaces;

public interface ICell
{
    int RowIndex { get; }

    int ColIndex { get; }

    int ColSpan { get; }

    string Content { get; }
}
