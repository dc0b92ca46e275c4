namespace Lornetec.Utilities.NetStandard.Extensions;

public static class MathExtensions
{
    /// <summary>The largest of the values.</summary>
    public static float Max(params float[] values) => values.Max();

    /// <summary>The smallest of the values.</summary>
    public static int Min(params int[] values) => values.Min();
}
