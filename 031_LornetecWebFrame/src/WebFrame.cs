/*
 * Defines a callback type that takes a Windows Forms key plus separate Ctrl, Alt and Shift flags
 * and returns a bool.
 */
using System.Windows.Forms;

namespace Lornetec.WebFrame
{
    public delegate bool HandleKeyDelegate(Keys key, bool ctrl, bool alt, bool shift);
}
