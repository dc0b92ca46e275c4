using System.Collections;
using System.Collections.Generic;

namespace Lornetec.CompareTool.CompareSelector;

/// <summary>
/// Map the two enum instances, keeping in mind
/// that "1" of enum A does not have to equal
/// "1" of enum B - they need to be mapped manually.
/// </summary>
public class EnumMapper<TBundleEnum, THostEnum> : IEnumerable<KeyValuePair<TBundleEnum, THostEnum>>
    where TBundleEnum : struct
    where THostEnum : struct
{
    /// <summary>
    /// Both directions are kept in step by Add, so each side's lookup is O(1).
    /// </summary>
    private readonly Dictionary<TBundleEnum, THostEnum> bundleEnumMap;
    private readonly Dictionary<THostEnum, TBundleEnum> hostEnumMap;

    public EnumMapper()
    {
        bundleEnumMap = new Dictionary<TBundleEnum, THostEnum>();
        hostEnumMap = new Dictionary<THostEnum, TBundleEnum>();
    }

    public void Add(TBundleEnum bundleEnumValue, THostEnum hostEnumValue)
    {
        // Adding a key again overwrites it, but the old reverse entry stays, so mapping two values
        // to one target leaves a stale reverse pair.
        bundleEnumMap[bundleEnumValue] = hostEnumValue;
        hostEnumMap[hostEnumValue] = bundleEnumValue;
    }

    public THostEnum ToHost(TBundleEnum bundleEnumValue)
    {
        // Throws KeyNotFoundException for an unmapped value; there is no default.
        return bundleEnumMap[bundleEnumValue];
    }

    public TBundleEnum ToBundle(THostEnum hostEnumValue)
    {
        return hostEnumMap[hostEnumValue];
    }

    public IEnumerator<KeyValuePair<TBundleEnum, THostEnum>> GetEnumerator()
    {
        // Enumerates bundle-to-host pairs, which is what makes collection-initializer syntax with
        // Add work.
        return bundleEnumMap.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
