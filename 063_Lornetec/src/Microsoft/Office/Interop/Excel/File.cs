using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;


namespace Microsoft.Office.Interop.Excel;

/// <summary>
/// Represents an individual file.  This is a member of the <see cref="T:Microsoft.Office.Interop.Excel.Files" /> collection.
/// </summary>
[ComImport]
[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
[Guid("00020899-0000-0000-C000-000000000046")]
[DefaultMember("_Default")]
[TypeIdentifier]
public interface File : IEnumerable
{
}
