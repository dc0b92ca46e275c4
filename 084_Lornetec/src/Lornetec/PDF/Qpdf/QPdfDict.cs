/*
 * Wraps a native dictionary object, addressed by Handle and Ref.Id, and sends every key operation
 * straight to the API with no caching. Values come back as native refs, which Context.Resolve
 * turns into typed wrappers. Typed lookups treat a missing key and a null value as absent, and
 * throw InvalidCastException on any other type mismatch.
 */
using System.Diagnostics.CodeAnalysis;

namespace Lornetec.PDF.Qpdf;

public sealed class QPdfDict : QPdfObject
{
    internal QPdfDict(QPdfRef @ref, QPdfContext context) : base(@ref, context)
    {
    }

    public IReadOnlyList<string> GetKeys()
    {
        return API.QPDF_GetKeys(Handle, Ref.Id);
    }

    /// <summary>
    /// A missing key returns false with a QPdfNull wrapper on a default ref, so result is never
    /// null. A present key holding null still returns true.
    /// </summary>
    public bool TryGetValue(string key, out QPdfObject result)
    {
        if (!API.QPDF_OH_Has_Key(Handle, Ref.Id, key))
        {
            result = new QPdfNull(default, Context);
            return false;
        }

        result = Context.Resolve(API.QPDF_OH_Get_Key(Handle, Ref.Id, key));
        return true;
    }

    /// <summary>
    /// Unlike the untyped overload, a present null value counts as absent here. A value of the
    /// wrong type throws instead of returning false.
    /// </summary>
    public bool TryGetValue<T>(string key, [NotNullWhen(true)] out T? result)
        where T : QPdfObject
    {
        if (!API.QPDF_OH_Has_Key(Handle, Ref.Id, key))
        {
            result = default(T);
            return false;
        }

        var raw = Context.Resolve(API.QPDF_OH_Get_Key(Handle, Ref.Id, key));

        if (raw is QPdfNull)
        {
            result = default(T);
            return false;
        }

        if (raw is not T obj)
        {
            throw new InvalidCastException(
                $"Expected result of type {typeof(T).Name}, instead got {raw.GetType().Name}");
        }

        result = obj;
        return true;
    }

    /// <summary>
    /// Follows the same rules as TryGetValue&lt;T&gt;, but reports absence by returning null.
    /// </summary>
    public T? GetValueOrDefault<T>(string key)
        where T : QPdfObject
    {
        if (!API.QPDF_OH_Has_Key(Handle, Ref.Id, key))
        {
            return default(T);
        }

        var raw = Context.Resolve(API.QPDF_OH_Get_Key(Handle, Ref.Id, key));

        if (raw is QPdfNull)
        {
            return default(T);
        }

        if (raw is not T obj)
        {
            throw new InvalidCastException(
                $"Expected result of type {typeof(T).Name}, instead got {raw.GetType().Name}");
        }

        return obj;
    }

    public bool HasKey(string key)
    {
        return API.QPDF_OH_Has_Key(Handle, Ref.Id, key);
    }

    /// <summary>
    /// No key check is made here. Use HasKey or TryGetValue when the key may be absent.
    /// </summary>
    public QPdfObject GetKey(string key)
    {
        var valRef = API.QPDF_OH_Get_Key(Handle, Ref.Id, key);
        return Context.Resolve(valRef);
    }

    /// <summary>
    /// The type check is left to Context.Resolve&lt;T&gt;, and a null value gets no special
    /// handling here.
    /// </summary>
    public T GetKey<T>(string key) where T : QPdfObject
    {
        var valRef = API.QPDF_OH_Get_Key(Handle, Ref.Id, key);
        return Context.Resolve<T>(valRef);
    }

    public void RemoveKey(string key)
    {
        API.QPDF_OH_Remove_Key(Handle, Ref.Id, key);
    }

    public void ReplaceKey(string key, QPdfObject obj)
    {
        // Only obj's native id is passed, and it is used together with this dictionary's Handle.
        API.QPDF_OH_Replace_Key(Handle, Ref.Id, key, obj.Ref.Id);
    }

    public void ReplaceKey(string key, string s)
    {
        API.QPDF_OH_Replace_Key(Handle, Ref.Id, key, s);
    }
}
