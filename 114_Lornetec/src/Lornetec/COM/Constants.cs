/*
 * Holds the COM interface ids and HRESULT codes that the COM wrappers compare against.
 * HresultToName turns a code back into its constant name for error messages. Codes are kept as
 * uint, so they compare directly with the uint results from the PreserveSig declarations.
 */
using System;

namespace Lornetec.COM;

public static class Constants {
    /// <summary>
    /// These are the standard IIDs of IUnknown and IClassFactory; ClassFactory passes the
    /// IClassFactory one to DllGetClassObject.
    /// </summary>
    public static readonly Guid IUnknownGUID  = new("00000000-0000-0000-C000-000000000046");
    public static readonly Guid IClassFactoryGUID = new("00000001-0000-0000-C000-000000000046");

    // Simple Success/Failure returns
    public const uint S_OK               = 0;
    /// <summary>
    /// In an HRESULT the top bit marks failure, the next field is the facility and the low 16 bits
    /// are the code. For example, E_ACCESSDENIED 0x80070005 has facility 7 (Win32) and code 5, so
    /// the 0x8007xxxx values here wrap Win32 error codes.
    /// </summary>
    public const uint E_NOTIMPL          = 0x80004001;
    public const uint E_NOINTERFACE      = 0x80004002;
    public const uint E_POINTER          = 0x80004003;
    public const uint E_ABORT            = 0x80004004;
    public const uint E_FAIL             = 0x80004005;
    public const uint E_UNEXPECTED       = 0x8000FFFF;
    public const uint E_ACCESSDENIED     = 0x80070005;
    public const uint E_HANDLE           = 0x80070006;
    public const uint E_OUTOFMEMORY      = 0x8007000E;
    public const uint E_INVALIDARG       = 0x80070057;
    public const uint RPC_E_CALL_REJECTED = 0x80010001;

    // Disp Errors
    public const uint DISP_E_UNKNOWNINTERFACE = 0x80020001;
    /// <summary>
    /// The Automation (IDispatch) errors all share the 0x8002 prefix. DispatchHelper maps
    /// DISP_E_UNKNOWNNAME to "property absent" and DISP_E_UNKNOWNLCID to an exception.
    /// </summary>
    public const uint DISP_E_MEMBERNOTFOUND   = 0x80020003;
    public const uint DISP_E_PARAMNOTFOUND    = 0x80020004;
    public const uint DISP_E_TYPEMISMATCH     = 0x80020005;
    public const uint DISP_E_UNKNOWNNAME      = 0x80020006;
    public const uint DISP_E_NONAMEDARGS      = 0x80020007;
    public const uint DISP_E_BADVARTYPE       = 0x80020008;
    public const uint DISP_E_EXCEPTION        = 0x80020009;
    public const uint DISP_E_OVERFLOW         = 0x8002000A;
    public const uint DISP_E_UNKNOWNLCID      = 0x8002000C;
    public const uint DISP_E_BADPARAMCOUNT    = 0x8002000E;
    public const uint DISP_E_PARAMNOTOPTIONAL = 0x8002000F;

    /// <summary>
    /// Each case returns the constant's own identifier through nameof. For example, 0x80020006
    /// gives "DISP_E_UNKNOWNNAME", so renaming a constant changes the text in logged messages.
    /// </summary>
    public static string HresultToName(uint hResult) {
        switch (hResult) {
            case S_OK:
                return nameof(S_OK);
            case E_NOTIMPL:
                return nameof(E_NOTIMPL);
            case E_NOINTERFACE:
                return nameof(E_NOINTERFACE);
            case E_POINTER:
                return nameof(E_POINTER);
            case E_ABORT:
                return nameof(E_ABORT);
            case E_FAIL:
                return nameof(E_FAIL);
            case E_UNEXPECTED:
                return nameof(E_UNEXPECTED);
            case E_ACCESSDENIED:
                return nameof(E_ACCESSDENIED);
            case E_HANDLE:
                return nameof(E_HANDLE);
            case E_OUTOFMEMORY:
                return nameof(E_OUTOFMEMORY);
            case E_INVALIDARG:
                return nameof(E_INVALIDARG);
            case RPC_E_CALL_REJECTED:
                return nameof(RPC_E_CALL_REJECTED);
            case DISP_E_UNKNOWNINTERFACE:
                return nameof(DISP_E_UNKNOWNINTERFACE);
            case DISP_E_MEMBERNOTFOUND:
                return nameof(DISP_E_MEMBERNOTFOUND);
            case DISP_E_PARAMNOTFOUND:
                return nameof(DISP_E_PARAMNOTFOUND);
            case DISP_E_TYPEMISMATCH:
                return nameof(DISP_E_TYPEMISMATCH);
            case DISP_E_UNKNOWNNAME:
                return nameof(DISP_E_UNKNOWNNAME);
            case DISP_E_NONAMEDARGS:
                return nameof(DISP_E_NONAMEDARGS);
            case DISP_E_BADVARTYPE:
                return nameof(DISP_E_BADVARTYPE);
            case DISP_E_EXCEPTION:
                return nameof(DISP_E_EXCEPTION);
            case DISP_E_OVERFLOW:
                return nameof(DISP_E_OVERFLOW);
            case DISP_E_UNKNOWNLCID:
                return nameof(DISP_E_UNKNOWNLCID);
            case DISP_E_BADPARAMCOUNT:
                return nameof(DISP_E_BADPARAMCOUNT);
            case DISP_E_PARAMNOTOPTIONAL:
                return nameof(DISP_E_PARAMNOTOPTIONAL);
            default:
                // Any code not listed above, including every success code other than zero, gives
                // this fixed text.
                return "UNKNOWN";
        }
    }
}
