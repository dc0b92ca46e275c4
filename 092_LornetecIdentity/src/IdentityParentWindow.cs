namespace Lornetec.Identity;

using System;

using log4net;

/// <summary>
/// Helper that consumers with custom UI-thread handling use to supply the parent window
/// handle for interactive sign-in prompts. Consumers that hold their own message-pump
/// window should set <see cref="Resolver"/> to return their window handle.
/// </summary>
public static class IdentityParentWindow
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(IdentityParentWindow));

    private static Func<IntPtr> _resolver;

    /// <summary>
    /// Consumer-installed window-handle resolver. Return the host's parent window
    /// handle (HWND) for the prompt to parent to, or
    /// <see cref="IntPtr.Zero"/> for the platform-default. Most consumers leave this null.
    /// </summary>
    public static Func<IntPtr> Resolver
    {
        get => _resolver;
        set => _resolver = value;
    }

    /// <summary>
    /// Resolves the current parent window handle, falling back to
    /// <see cref="IntPtr.Zero"/> if no resolver is installed or the resolver throws.
    /// </summary>
    public static IntPtr ResolveMainWindowHandle()
    {
        // Copy the field once so a concurrent setter cannot swap it between the null check and the
        // call.
        var resolver = _resolver;
        if (resolver == null)
        {
            return IntPtr.Zero;
        }

        // A throwing resolver must not break sign-in; the prompt then parents to the platform
        // default instead.
        try
        {
            return resolver();
        }
        catch (Exception ex)
        {
            // Only the message is logged, not the stack, keeping the warning to one line.
            Log.Warn("ResolveMainWindowHandle threw: " + ex.Message);
            return IntPtr.Zero;
        }
    }
}
