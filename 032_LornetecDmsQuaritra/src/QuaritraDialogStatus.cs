using log4net;

namespace Lornetec.Dms.Quaritra
{
    /// <summary>
    /// Outcome of an open or save dialog shown by Renvobex 365.
    /// </summary>
    public enum QuaritraDialogStatus
    {
        Succeeded,
        Cancelled,
        Failed
    }
}
