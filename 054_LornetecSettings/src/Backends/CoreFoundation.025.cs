using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace Lornetec.Settings.Backends;

/// <summary>
/// The few CoreFoundation calls the macOS preferences readers use (CFString creation,
/// CFPreferences reads and string extraction), with owned references released on dispose.
/// </summary>
[SupportedOSPlatform("macos")]
public static class CoreFoundation
{
    private const string Library = "/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation";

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
    private static extern void CFRelease(nint cf);
}
