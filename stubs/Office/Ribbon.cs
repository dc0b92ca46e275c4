// Stand-in for the Office primary interop assembly (Microsoft.Office.Core, not served): the ribbon
// extensibility interfaces the add-in callers use, declared as in the Office type library. Office itself
// calls IRibbonExtensibility and hands out the IRibbonControl/IRibbonUI instances.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
    [ComImport, Guid("000C0396-0000-0000-C000-000000000046")]
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    [ComImport, Guid("000C0395-0000-0000-C000-000000000046")]
    public interface IRibbonControl
    {
        object Context { get; }
    }

    [ComImport, Guid("000C03A7-0000-0000-C000-000000000046")]
    public interface IRibbonUI
    {
        void Invalidate();
    }
}
