namespace Lornetec.Utilities.NetStandard.Extensions;

public static partial class EnumerableExtensions
{
    /// <summary>
    /// Passes <paramref name="value"/> to <paramref name="f"/>, so a series of steps reads as a
    /// chain: <c>root.Apply(Step1).Apply(Step2)</c>.
    /// </summary>
    public static TR Apply<T, TR>(this T value, Func<T, TR> f)
    {
        return f(value);
    }
}
