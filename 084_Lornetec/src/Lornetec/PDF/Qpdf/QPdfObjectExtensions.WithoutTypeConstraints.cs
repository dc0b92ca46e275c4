/*
 * Extension helpers for qpdf objects: reading numbers as double, appending text to stream data,
 * removing an indirect array item by id, copying and merging dictionary keys, and looking up keys
 * up the /Parent chain. The non-generic and throwing inherited lookups all delegate to the generic
 * GetInheritedOrDefault.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.Qpdf;

public static class QPdfObjectExtensions
{
    public static double ReadNumber(this QPdfObject obj)
    {
        // Integers are widened to double; any other object kind throws instead of giving zero.
        return obj switch
        {
            QPdfInteger pdfInt => pdfInt.Value,
            QPdfReal pdfReal => pdfReal.AsDouble(),
            _ => throw new InvalidOperationException("Expected numeric object, got " + obj.GetType().Name),
        };
    }
        
    public static void AppendContent(this QPdfStream stream, string content)
    {
        var data = stream.GetData();
        // The newlines keep added operators from fusing with the last existing token; for 10
        // existing bytes and content "q", 3 bytes are added, making 13.
        var newContent = Encoding.ASCII.GetBytes("\n" + content + "\n");

        var newData = new byte[data.Length + newContent.Length];
        Buffer.BlockCopy(data, 0, newData, 0, data.Length);
        Buffer.BlockCopy(newContent, 0, newData, data.Length, newContent.Length);
        stream.ReplaceData(newData);
    }
        
    public static bool Remove(this QPdfArray arr, QPdfObject target)
    {
        // Matching goes by object id, so direct targets are rejected.
        if (!target.IsIndirect())
        {
            throw new ArgumentException("expected an indirect taget");
        }


        var targetId = target.GetId();
        foreach (var (o, idx) in arr.Items.SelectWithIndex())
        {
            if (o.GetId() == targetId)
            {
                arr.RemoveAt(idx);
                // Only the first item with a matching id is removed.
                return true;
            }

        }

        return false;
    }

    public static QPdfDict Clone(this QPdfDict dict)
    {
        var newdict = dict.Context.CreateDict(false);
        foreach (var key in dict.GetKeys())
        {
            newdict.ReplaceKey(key, dict.GetKey(key));
        }
        
        return newdict;
    }

    public static void MergeWith(this QPdfDict dict, QPdfDict other)
    {
        foreach (var key in other.GetKeys())
        {
            // Existing keys win; only keys missing here are taken from other.
            if (!dict.HasKey(key))
            {
                dict.ReplaceKey(key, other.GetKey(key));
            }
        }
        
    }
    
    public static T? GetInheritedOrDefault<T>(this QPdfDict dict, string key)
        where T : QPdfObject
    {
        QPdfDict? d = dict;
        HashSet<QPdfObjectId> visitedParents = new();
        while (d != null)
        {
            // Only indirect dicts are tracked; revisiting one means the /Parent chain loops, so
            // the lookup returns null instead of never ending.
            if (d.IsIndirect() && !visitedParents.Add(d.GetId()))
            {
                // cyclical parents?
                return null;
            }

            
            // The nearest dict holding the key wins, so a child overrides its ancestors.
            if (d.TryGetValue<T>(key, out var value))
            {
                return value;
            }

            d = d.GetValueOrDefault<QPdfDict>("/Parent");
        }

        return null;
    }

    
    public static QPdfObject? GetInheritedOrDefault(this QPdfDict dict, string key)
        => GetInheritedOrDefault<QPdfObject>(dict, key);
    
    
    public static T GetInherited<T>(this QPdfDict dict, string key)
        where T : QPdfObject
    {
        var value = GetInheritedOrDefault<T>(dict, key);
        return value.AssertNotNull("could not find inherited key: " + key);
    }

    
    public static QPdfObject GetInherited(this QPdfDict dict, string key)
        => GetInherited<QPdfObject>(dict, key);
}
