/*
 * Defines two shell modes, with Normal as the enum's default zero value.
 */
namespace Lornetec.Sweeper.UI.Shell
{
    public enum ShellAppMode
    {
        Normal,
        AdminProfileEditor,
    }
}
