/*
 * Keeps a native real as the exact text the API returns and parses it to a double on demand,
 * caching both.
 */
using System.Globalization;
using System.Runtime.InteropServices;

namespace Lornetec.PDF.Qpdf;

public sealed class QPdfReal : QPdfObject
{
    private string? m_value;
    private double? m_valueDouble;

    internal QPdfReal(QPdfRef @ref, QPdfContext context) : base(@ref, context)
    {
    }

    public string Value
    {
        get
        {
            if (m_value != null) return m_value;

            if (API.QPDF_OH_Get_Value_As_Real(Handle, Ref.Id, out nint value, out ulong len) == 0)
                throw new InvalidOperationException("QPdfInteger does not contain an integer");

            // The checked cast throws rather than truncating a length above int.MaxValue.
            m_value = Marshal.PtrToStringUTF8(value, checked((int)len));

            return m_value;
        }
    }

    public double AsDouble()
    {
        // Invariant culture keeps "." as the decimal separator under any locale.
        return m_valueDouble ??= double.Parse(Value, CultureInfo.InvariantCulture);
    }
}
