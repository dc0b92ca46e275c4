using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;


namespace Microsoft.Office.Interop.Excel;

/// <summary>
/// A collection of all the <see cref="T:Microsoft.Office.Interop.Excel.File" /> objects in the specified parent object.
/// </summary>
[ComImport]
[DefaultMember("_Default")]
[Guid("00020898-0000-0000-C000-000000000046")]
[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
[TypeIdentifier]
public interface Files : IEnumerable
{
}
