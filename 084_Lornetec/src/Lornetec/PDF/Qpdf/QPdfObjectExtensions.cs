/*
 * Adds helpers over the qpdf object wrappers that compose their basic calls: numeric reads that
 * accept integer or real objects, byte-level edits of stream data, array removal by object
 * identity, and dictionary copying, merging and key lookup along /Parent chains. Each helper works
 * in place on the wrappers it receives, except Clone, which builds a new dictionary in the
 * source's context.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Lornetec.PDF.Extensions;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.Qpdf;

public static class QPdfObjectExtensions
{
    /// <summary>
    /// Integers give their Value and reals go through AsDouble; any other object type throws.
    /// </summary>
    public static double ReadNumber(this QPdfObject obj)
    {
        return obj switch
        {
            QPdfInteger c => c.Value,
            QPdfReal r => r.AsDouble(),
            _ => throw new InvalidOperationException("Expected numeric object, got " + obj.GetType().Name)
        };
    }

    /// <summary>
    /// Each side gets a newline so the text cannot fuse with the last existing token; for example,
    /// data "q" plus "Q" becomes "q\n\nQ\n". Encoding.ASCII turns non-ASCII characters into '?'.
    /// </summary>
    public static void AppendContent(this QPdfStream stream, string content)
    {
        byte[] data = stream.GetData();
        byte[] append = Encoding.ASCII.GetBytes("\n" + content + "\n");
        byte[] final = new byte[data.Length + append.Length];

        Buffer.BlockCopy(data, 0, final, 0, data.Length);
        Buffer.BlockCopy(append, 0, final, data.Length, append.Length);

        stream.ReplaceData(final);
    }

    /// <summary>
    /// Matching is by object id, so only indirect targets can be found. Only the first match is
    /// removed.
    /// </summary>
    public static bool Remove(this QPdfArray arr, QPdfObject target)
    {
        if (!target.IsIndirect())
            throw new ArgumentException("expected an indirect taget");

        QPdfObjectId id = target.GetId();

        foreach ((QPdfObject item, int index) in arr.Items.SelectWithIndex())
        {
            if (item.GetId() == id)
            {
                // Returning right away means the enumeration never continues over an array whose
                // indexes have just shifted.
                arr.RemoveAt(index);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Each key's value, as returned by GetKey, is put into a new dictionary created in the same
    /// context.
    /// </summary>
    public static QPdfDict Clone(this QPdfDict dict)
    {
        QPdfDict clone = dict.Context.CreateDict(false);

        foreach (string key in dict.GetKeys())
        {
            clone.ReplaceKey(key, dict.GetKey(key));
        }

        return clone;
    }

    /// <summary>
    /// Keys already in dict win; for example, {/A 1} merged with {/A 2, /B 3} gives {/A 1, /B 3}.
    /// </summary>
    public static void MergeWith(this QPdfDict dict, QPdfDict other)
    {
        foreach (string key in other.GetKeys())
        {
            if (!dict.HasKey(key))
                dict.ReplaceKey(key, other.GetKey(key));
        }
    }

    /// <summary>
    /// Walks from dict up through /Parent links and returns the first value that TryGetValue
    /// yields. It returns null when the chain ends without one.
    /// </summary>
    public static T? GetInheritedOrDefault<T>(this QPdfDict dict, string key) where T: QPdfObject
    {
        QPdfDict? cursor = dict;
        HashSet<QPdfObjectId> visited = new();

        while (cursor != null)
        {
            // Only indirect dictionaries are recorded, so a /Parent loop is caught when it
            // revisits one of them, and the walk then gives null.
            if (cursor.IsIndirect() && !visited.Add(cursor.GetId()))
                return null;

            if (cursor.TryGetValue(key, out T? value))
                return value;

            cursor = cursor.GetValueOrDefault<QPdfDict>("/Parent");
        }

        return null;
    }

    public static QPdfObject? GetInheritedOrDefault(this QPdfDict dict, string key)
        => dict.GetInheritedOrDefault<QPdfObject>(key);

    public static T GetInherited<T>(this QPdfDict dict, string key) where T: QPdfObject
        => dict.GetInheritedOrDefault<T>(key).AssertNotNull("could not find inherited key: " + key);

    public static QPdfObject GetInherited(this QPdfDict dict, string key)
        => dict.GetInherited<QPdfObject>(key);
}
