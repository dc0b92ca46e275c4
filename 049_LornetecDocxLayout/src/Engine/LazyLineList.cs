using System.Collections;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// A block's lines, computed on first use and then cached, so blocks whose
/// lines are never read cost no line computation.
/// </summary>
internal sealed class LazyLineList : IReadOnlyList<LineFrame>
{
    private readonly Lazy<IReadOnlyList<LineFrame>> lines;

    public LazyLineList(Func<IReadOnlyList<LineFrame>> factory)
    {
        // Lazy with its default thread-safety mode runs the factory at most once even under
        // concurrent reads; a factory exception is cached and rethrown on every later access.
        lines = new Lazy<IReadOnlyList<LineFrame>>(factory);
    }

    public LineFrame this[int index] => lines.Value[index];

    /// <summary>
    /// Reading Count alone forces the whole line computation.
    /// </summary>
    public int Count => lines.Value.Count;

    public IEnumerator<LineFrame> GetEnumerator() => lines.Value.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
