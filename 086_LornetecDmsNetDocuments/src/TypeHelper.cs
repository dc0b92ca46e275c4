using System;
using System.Runtime.InteropServices;

namespace Lornetec.Dms.NetDocuments;

/// <summary>
/// Provides helpful methods that are related to work with Com objects.
/// </summary>
public static class TypeHelper
{
    /// <summary>
    /// Gets the instance of Com object with specified ProgId.
    /// </summary>
    /// <param name="progId">The ProgID.</param>
    public static object? GetInstance(string progId)
    {
        var type = Type.GetTypeFromProgID(progId);
        // Returns null instead of throwing when no class is registered for the ProgID; callers
        // must handle null.
        return type is null ? null : Activator.CreateInstance(type);
    }

    /// <summary>
    /// Releases reference to COM object if passed object is COM wrapper.
    /// </summary>
    /// <param name="value">The reference to the release object.</param>
    public static void ReleaseCOMObject(object? value)
    {
        // FinalReleaseComObject drops every reference count of the wrapper, so any other holder of
        // the same runtime callable wrapper can no longer use it; non-COM and null values are
        // ignored.
        if (value is not null && Marshal.IsComObject(value))
            Marshal.FinalReleaseComObject(value);
    }
}
