/*
 * Reads a native integer once and caches it in m_cachedValue, so later reads skip the API.
 */
using System.Diagnostics.CodeAnalysis;

namespace Lornetec.PDF.Qpdf;

public sealed class QPdfInteger : QPdfObject
{
    private int? m_cachedValue;

    internal QPdfInteger(QPdfRef @ref, QPdfContext context) : base(@ref, context)
    {
    }

    public int Value
    {
        get
        {
            if (m_cachedValue.HasValue)
                return m_cachedValue.Value;

            // On a zero return nothing is cached, so the next read retries.
            if (API.QPDF_OH_Get_Value_As_Int(Handle, Ref.Id, out int val) == 0)
                throw new InvalidOperationException("QPdfInteger does not contain an integer");

            m_cachedValue = val;
            return val;
        }
    }
}
