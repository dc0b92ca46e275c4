/*
 * Activation policy kinds; Activate saves the chosen one, Manual by default.
 */
namespace Lornetec.CompareTool.Activation
{
    public enum PolicyType
    {
        None,
        Manual,
        CurrentUser,
        LocalMachine
    }
}
