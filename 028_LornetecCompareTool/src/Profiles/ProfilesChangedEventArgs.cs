/*
 * Event data for a profiles change: Empty sets neither name, and IsRename needs both RenamedFrom
 * and RenamedTo to be non-null.
 */
namespace Lornetec.CompareTool.Profiles;

public class ProfilesChangedEventArgs : EventArgs
{
    public static readonly ProfilesChangedEventArgs Empty = new();

    public string RenamedFrom
    {
        get;
        init;
    }
    public string RenamedTo
    {
        get;
        init;
    }
    public bool IsRename => RenamedFrom != null && RenamedTo != null;
}
