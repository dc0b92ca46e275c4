using System.Runtime.InteropServices;


namespace Microsoft.Office.Interop.Excel;

/// <summary>
/// Represents a Microsoft Excel workbook.
/// </summary>
[ComImport]
[TypeIdentifier]
[Guid("000208DA-0000-0000-C000-000000000046")]
[InterfaceType(ComInterfaceType.InterfaceIsDual)]
public interface Workbook
{
}
