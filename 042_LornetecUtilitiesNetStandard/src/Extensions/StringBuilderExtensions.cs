using System.Text;

namespace Lornetec.Utilities.NetStandard.Extensions;

/// <summary>
/// Character searches on a <see cref="StringBuilder"/> without first turning it into a string.
/// </summary>
public static class StringBuilderExtensions
{
    /// <summary>Index of the first <paramref name="value"/>, or -1.</summary>
    public static int IndexOf(this StringBuilder builder, char value)
    {
        for (var i = 0; i < builder.Length; i++)
        {
            if (builder[i] == value)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>Index of the last <paramref name="value"/>, or -1.</summary>
    public static int LastIndexOf(this StringBuilder builder, char value)
    {
        for (var i = builder.Length - 1; i >= 0; i--)
        {
            if (builder[i] == value)
            {
                return i;
            }
        }

        return -1;
    }

    public static bool Contains(this StringBuilder builder, char value) => builder.IndexOf(value) >= 0;

    /// <summary>
    /// Finds the first character that is one of <paramref name="anyOf"/>; <paramref name="index"/> is -1
    /// when there is none.
    /// </summary>
    public static bool TryFindIndexOfAny(this StringBuilder builder, char[] anyOf, out int index)
    {
        for (var i = 0; i < builder.Length; i++)
        {
            if (System.Array.IndexOf(anyOf, builder[i]) >= 0)
            {
                index = i;
                return true;
            }
        }

        index = -1;
        return false;
    }

    /// <summary>
    /// Finds the last character that is one of <paramref name="anyOf"/>; <paramref name="index"/> is -1
    /// when there is none.
    /// </summary>
    public static bool TryFindLastIndexOfAny(this StringBuilder builder, char[] anyOf, out int index)
    {
        for (var i = builder.Length - 1; i >= 0; i--)
        {
            if (System.Array.IndexOf(anyOf, builder[i]) >= 0)
            {
                index = i;
                return true;
            }
        }

        index = -1;
        return false;
    }
}
