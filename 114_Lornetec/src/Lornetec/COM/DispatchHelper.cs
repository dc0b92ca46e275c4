using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Lornetec.COM;

/// <summary>
///     Provides an instance of an IDispatch interface for use by the wrapped .NET
///     instance.
/// </summary>
/// <typeparam name="T">the wrapped .NET type.</typeparam>
public sealed class DispatchHelper<T> : IDisposable {
    private readonly IDispatch wrappedDispatch;
    private          T         onObj;

    /// <summary>
    ///     Creates a new instance of the <see cref="DispatchHelper{T}" /> class.
    /// </summary>
    /// <param name="obj">the .NET object that exposes an IDispatch interface.</param>
    public DispatchHelper(T obj) {
        // The original object is kept because property access goes through reflection on it, while
        // the dispatch interface is used only for name lookups.
        onObj = obj;
        // Get object from IUnknown
        var objPtr = Marshal.GetIUnknownForObject(obj!);
        wrappedDispatch = (IDispatch)Marshal.GetTypedObjectForIUnknown(objPtr, typeof(IDispatch));
        // Releases the reference added by GetIUnknownForObject; the typed wrapper keeps its own
        // reference.
        Marshal.Release(objPtr);
    }

    private uint GetDispId(string name) {
        var thisGuid = Guid.Empty;
        var dispIds  = new int[1];
        // Looks up a single name; the returned code is what matters, and the dispatch id itself is
        // discarded.
        return wrappedDispatch.GetIDsOfNames(ref thisGuid, new[] { name }, 1, 2048 /* LOCALE_SYSTEM_DEFAULT */, dispIds);
    }

    /// <summary>
    ///     Gets a value indicating whether the specified property is present in the wrapped object.
    /// </summary>
    /// <param name="property">the name of the property to check for.</param>
    public bool HasProperty(string property) {
        // An unknown name gives false; any other failure code throws, so false always means the
        // name is absent.
        var hRes = GetDispId(property);
        switch (hRes) {
            case Constants.S_OK:
                return true;
            case Constants.DISP_E_UNKNOWNNAME:
                return false;
            case Constants.DISP_E_UNKNOWNLCID:
                throw new LornetecComException("Unknown LCID");
            case Constants.E_OUTOFMEMORY:
                throw new LornetecComException("Out of Memory");
            default:
                throw new LornetecComException(
                    $"Unhandled return code: {hRes} ({Constants.HresultToName(hRes)})");
        }
    }

    /// <summary>
    ///     Gets the specified property by name.
    /// </summary>
    /// <typeparam name="TV">the return type for that property.</typeparam>
    /// <param name="property">the property name.</param>
    /// <exception cref="Lornetec.COM.LornetecComException">Thrown when the property does not exist.</exception>
    public TV GetProperty<TV>(string property) {
        if (!HasProperty(property)) {
            throw new LornetecComException("no such property");
        }

        // Uses the InvariantCulture overload; a null property value cast to a value type will
        // throw.
        return (TV)typeof(T).InvokeMember(property, BindingFlags.GetProperty, null, onObj!, null,
            System.Globalization.CultureInfo.InvariantCulture)!;
    }

    /// <summary>
    ///     Sets the specified property with the provided value.
    /// </summary>
    /// <typeparam name="TV">the .NET type of the property</typeparam>
    /// <param name="property">the name of the property.</param>
    /// <param name="value">the new value of the property.</param>
    public void SetProperty<TV>(string property, TV value) {
        // An unknown property name is silently ignored; no exception is thrown.
        if (HasProperty(property)) {
            typeof(T).InvokeMember(property, BindingFlags.SetProperty, null, onObj, new object[] { value! },
                System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    /// <inheritdoc />
    public void Dispose() {
        // Releases only the dispatch wrapper; the wrapped object stays alive and usable.
        Marshal.ReleaseComObject(wrappedDispatch!);
    }
}
