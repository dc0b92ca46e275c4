/*
 * Merges dictionaries into a new one, where later sources overwrite earlier keys.
 */
using System.Collections.Generic;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.CompareTool.AppInsightsAccess;

public static class DictionaryExtensions
{

    /// <summary>
    /// With me {A:1} and others {A:2, B:3}, the result is {A:2, B:3}. If others is null, me itself
    /// is returned rather than a copy; if me is null, an empty dictionary is returned.
    /// </summary>
    public static IDictionary<string,string> MergeLeft(this IDictionary<string,string> me, params IDictionary<string,string> [] others)
    {
        var result = new Dictionary<string, string>();
        if (others != null && me != null)
        {
            var dicts = new List<IDictionary<string, string>> { me }.Concat(others);
            foreach (var source in dicts)
            {
                foreach (var dictItem in source)
                {
                    result[dictItem.Key] = dictItem.Value;
                }
            }
        }
        else
        {
            if (me != null)
            {
                return me;
            }
        }

        return result;
    }
}
