// Stand-in for the CefSharp enums the parts use (the CefSharp packages are not served). Values are
// CEF's own.
namespace CefSharp
{
    [Flags]
    public enum CefEventFlags : uint
    {
        None = 0,
        CapsLockOn = 1 << 0,
        ShiftDown = 1 << 1,
        ControlDown = 1 << 2,
        AltDown = 1 << 3,
        LeftMouseButton = 1 << 4,
        MiddleMouseButton = 1 << 5,
        RightMouseButton = 1 << 6,
        CommandDown = 1 << 7,
        NumLockOn = 1 << 8,
        IsKeyPad = 1 << 9,
        IsLeft = 1 << 10,
        IsRight = 1 << 11,
        AltGrDown = 1 << 12,
        IsRepeat = 1 << 13,
    }

    public enum KeyType
    {
        RawKeyDown = 0,
        KeyDown,
        KeyUp,
        Char,
    }

    public enum KeyEventType
    {
        RawKeyDown = 0,
        KeyDown,
        KeyUp,
        Char,
    }

    public enum LogSeverity
    {
        Default = 0,
        Verbose = 1,
        Info = 2,
        Warning = 3,
        Error = 4,
        Fatal = 5,
        Disable = 99,
    }

    public enum WindowOpenDisposition
    {
        Unknown = 0,
        CurrentTab,
        SingletonTab,
        NewForegroundTab,
        NewBackgroundTab,
        NewPopup,
        NewWindow,
        SaveToDisk,
        OffTheRecord,
        IgnoreAction,
        NewPictureInPicture,
    }

    /// <summary>
    /// Only some of CEF's menu ids are named, so an id such as 103, CEF's reload without cache,
    /// casts to an unnamed value.
    /// </summary>
    public enum CefMenuCommand
    {
        NotFound = -1,
        Back = 100,
        Forward = 101,
        Reload = 102,
        StopLoad = 104,
        Undo = 110,
        Redo = 111,
        Cut = 112,
        Copy = 113,
        Paste = 114,
        Delete = 115,
        SelectAll = 116,
        Find = 130,
        Print = 131,
        ViewSource = 132,
        UserFirst = 26500,
        UserLast = 28500,
    }

    public enum CefErrorCode
    {
        None = 0,
        IoPending = -1,
        Failed = -2,
        Aborted = -3,
        InvalidArgument = -4,
        InvalidHandle = -5,
        FileNotFound = -6,
        TimedOut = -7,
        ConnectionRefused = -102,
        NameNotResolved = -105,
        InternetDisconnected = -106,
        CertCommonNameInvalid = -200,
        UnknownUrlScheme = -302,
    }
}

namespace CefSharp.Enums
{
    [Flags]
    public enum DragOperationsMask : uint
    {
        None = 0,
        Copy = 1,
        Link = 2,
        Generic = 4,
        Private = 8,
        Move = 16,
        Delete = 32,
        Every = uint.MaxValue,
    }
}
