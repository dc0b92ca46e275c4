using System;

namespace Lornetec.Utilities.NetStandard.Extensions;

/// <summary>Substring test with an explicit case rule.</summary>
public static class StringContainsMatchingCaseExtensions
{
    /// <summary>Ordinal, case-sensitive substring test.</summary>
    public static bool ContainsMatchingCase(this string value, string part)
    {
        return value.Contains(part, StringComparison.Ordinal);
    }
}
