using System.Collections.Generic;

namespace Lornetec.HttpListener.CompareTool.Services;

/// <summary>
/// Adds or removes the `compare-open-hidden` feature on a compare request's feature list.
/// </summary>
public static class CompareOpenVisibility
{
    public const string HiddenFeature = "compare-open-hidden";

    public static void Apply(List<string> features, bool hidden)
    {
        if (hidden)
        {
            // Adding only when absent keeps the feature at most once, so repeated calls with
            // hidden set leave one entry.
            if (!features.Contains(HiddenFeature))
            {
                features.Add(HiddenFeature);
            }
        }
        else
        {
            // List.Remove drops only the first match and does nothing when the feature is absent.
            features.Remove(HiddenFeature);
        }
    }
}
