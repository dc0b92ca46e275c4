using System.Runtime.InteropServices;

namespace Lornetec.COM;

/// <summary>
/// The class object a library's DllGetClassObject hands back, asked for by
/// <see cref="Constants.IClassFactoryGUID"/>. Declared with the same IID so that
/// <c>classObject as IClassFactory</c> queries the native object for it; no caller invokes its
/// methods, so none are declared here.
/// </summary>
[ComImport]
[Guid("00000001-0000-0000-C000-000000000046")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface IClassFactory {
}
