using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace Lornetec.Settings.Backends;

/// <summary>
/// The few CoreFoundation calls the macOS preferences readers and the settings backend use
/// (CFString, CFNumber and CFBoolean conversions, CFPreferences reads and writes), with owned
/// references released on dispose.
/// </summary>
[SupportedOSPlatform("macos")]
public static class CoreFoundation
{
    private const string Library = "/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation";

    /// <summary>
    /// CFNumberType of a 32-bit signed integer.
    /// </summary>
    private const nint kCFNumberSInt32Type = 3;

    /// <summary>
    /// The shared kCFBooleanTrue / kCFBooleanFalse constants, read once from the library's exports;
    /// they are never released.
    /// </summary>
    private static readonly Lazy<(nint True, nint False)> Booleans = new(() =>
    {
        var library = NativeLibrary.Load(Library);
        return (Marshal.ReadIntPtr(NativeLibrary.GetExport(library, "kCFBooleanTrue")),
                Marshal.ReadIntPtr(NativeLibrary.GetExport(library, "kCFBooleanFalse")));
    });

    /// <summary>
    /// An owned CoreFoundation reference (one obtained from a Create or Copy call); disposing it
    /// releases that reference. Converts to the raw pointer for calls that only borrow it.
    /// </summary>
    public sealed class CFRef : IDisposable
    {
        private nint _handle;

        internal CFRef(nint handle)
        {
            _handle = handle;
        }

        public bool IsNull => _handle == 0;

        public static implicit operator nint(CFRef reference) => reference._handle;

        public void Dispose()
        {
            if (_handle != 0)
            {
                CFRelease(_handle);
                _handle = 0;
            }
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct CFRange
    {
        public nint Location;
        public nint Length;
    }

    /// <summary>
    /// Creates a CFString holding <paramref name="text"/>.
    /// </summary>
    public static unsafe CFRef CFString(string text)
    {
        fixed (char* chars = text)
        {
            var handle = CFStringCreateWithCharacters(0, chars, text.Length);
            if (handle == 0)
            {
                throw new CFPreferencesIoException($"Unable to create a CFString for '{text}'");
            }

            return new CFRef(handle);
        }
    }

    /// <summary>
    /// Creates a CFNumber holding <paramref name="value"/>.
    /// </summary>
    public static unsafe CFRef CFNumber(int value)
    {
        var handle = CFNumberCreate(0, kCFNumberSInt32Type, &value);
        if (handle == 0)
        {
            throw new CFPreferencesIoException($"Unable to create a CFNumber for {value}");
        }

        return new CFRef(handle);
    }

    /// <summary>
    /// The shared CFBoolean for <paramref name="value"/>; borrowed, so it is not to be released.
    /// </summary>
    public static nint CFBoolean(bool value) => value ? Booleans.Value.True : Booleans.Value.False;

    /// <summary>
    /// The value of <paramref name="key"/> in the application domain <paramref name="applicationId"/>,
    /// searched through all of that domain's preference levels (forced ones included); a null
    /// reference when there is no value.
    /// </summary>
    public static CFRef CopyAppValue(nint key, nint applicationId) =>
        new CFRef(CFPreferencesCopyAppValue(key, applicationId));

    /// <summary>
    /// Whether the value of <paramref name="key"/> is forced by an administrator (a managed profile),
    /// so the user cannot change it.
    /// </summary>
    public static bool IsForced(nint key, nint applicationId) =>
        CFPreferencesAppValueIsForced(key, applicationId) != 0;

    /// <summary>
    /// Sets <paramref name="key"/> to <paramref name="value"/> in the current user's preferences of
    /// the application domain <paramref name="applicationId"/> (any host); a null value removes it.
    /// The change is only cached until <see cref="AppSynchronize"/>.
    /// </summary>
    public static void SetAppValue(nint key, nint value, nint applicationId) =>
        CFPreferencesSetAppValue(key, value, applicationId);

    /// <summary>
    /// Writes the cached changes of the application domain <paramref name="applicationId"/> to
    /// permanent storage; false when that fails.
    /// </summary>
    public static bool AppSynchronize(nint applicationId) =>
        CFPreferencesAppSynchronize(applicationId) != 0;

    /// <summary>
    /// Reads <paramref name="value"/> as a boolean; false when it is null or not a CFBoolean.
    /// </summary>
    public static bool TryGetBool(nint value, out bool flag)
    {
        flag = false;
        if (value == 0 || CFGetTypeID(value) != CFBooleanGetTypeID())
        {
            return false;
        }

        flag = CFBooleanGetValue(value) != 0;
        return true;
    }

    /// <summary>
    /// Reads <paramref name="value"/> as a 32-bit integer; false when it is null, not a CFNumber,
    /// or a number that does not convert to one without loss.
    /// </summary>
    public static unsafe bool TryGetInt(nint value, out int number)
    {
        number = 0;
        if (value == 0 || CFGetTypeID(value) != CFNumberGetTypeID())
        {
            return false;
        }

        int converted;
        if (CFNumberGetValue(value, kCFNumberSInt32Type, &converted) == 0)
        {
            return false;
        }

        number = converted;
        return true;
    }

    /// <summary>
    /// Reads <paramref name="value"/> as a string; false (and null) when it is null or not a CFString.
    /// </summary>
    public static unsafe bool TryGetString(nint value, out string text)
    {
        text = null;
        if (value == 0 || CFGetTypeID(value) != CFStringGetTypeID())
        {
            return false;
        }

        var length = CFStringGetLength(value);
        var buffer = new char[length];
        fixed (char* chars = buffer)
        {
            CFStringGetCharacters(value, new CFRange { Location = 0, Length = length }, chars);
        }

        text = new string(buffer);
        return true;
    }

    [DllImport(Library)]
    private static extern unsafe nint CFStringCreateWithCharacters(nint allocator, char* chars, nint numChars);

    [DllImport(Library)]
    private static extern nint CFStringGetLength(nint theString);

    [DllImport(Library)]
    private static extern unsafe void CFStringGetCharacters(nint theString, CFRange range, char* buffer);

    [DllImport(Library)]
    private static extern nuint CFStringGetTypeID();

    [DllImport(Library)]
    private static extern nuint CFGetTypeID(nint cf);

    [DllImport(Library)]
    private static extern nint CFPreferencesCopyAppValue(nint key, nint applicationId);

    [DllImport(Library)]
    private static extern byte CFPreferencesAppValueIsForced(nint key, nint applicationId);

    [DllImport(Library)]
    private static extern void CFPreferencesSetAppValue(nint key, nint value, nint applicationId);

    [DllImport(Library)]
    private static extern byte CFPreferencesAppSynchronize(nint applicationId);

    [DllImport(Library)]
    private static extern unsafe nint CFNumberCreate(nint allocator, nint theType, void* valuePtr);

    [DllImport(Library)]
    private static extern unsafe byte CFNumberGetValue(nint number, nint theType, void* valuePtr);

    [DllImport(Library)]
    private static extern nuint CFNumberGetTypeID();

    [DllImport(Library)]
    private static extern byte CFBooleanGetValue(nint boolean);

    [DllImport(Library)]
    private static extern nuint CFBooleanGetTypeID();

    [DllImport(Library)]
    private static extern void CFRelease(nint cf);
}
