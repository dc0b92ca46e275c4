namespace Lornetec.Bind.Text;

internal static class ListFreeze
{
	/// <summary>A read-only view of the finished list, so callers cannot add to it.</summary>
	public static IReadOnlyList<T> Freeze<T>(this List<T> list) => list.AsReadOnly();
}
