using System;

namespace Lornetec.Settings.Policy.Model;

/// <summary>Type of a settings value in the policy model.</summary>
public enum ManagedValueType
{
    /// <summary>Boolean value.</summary>
    Bool,

    /// <summary>Integer value.</summary>
    Number,

    /// <summary>String value.</summary>
    Text,

    /// <summary>
    /// One-of-N value.
    /// </summary>
    Enum,
}
