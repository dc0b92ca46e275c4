/*
 * Calls each handler of a delegate or event on its own, so an exception from one handler goes to
 * exceptionHandler and the later handlers still run. Each overload returns at once on a null
 * delegate, then walks GetInvocationList in order and calls every entry through DynamicInvoke with
 * the same arguments.
 */
namespace Lornetec.Utilities.NetStandard.Extensions;

public static class DelegateExtensions
{
    public static void SafeInvoke(this Action? action, Action<Exception> exceptionHandler)
    {
        if(action == null) return;

        foreach(var @delegate in action.GetInvocationList())
        {
            try
            {
                @delegate?.DynamicInvoke();
            }
            catch(Exception exception)
            {
                // DynamicInvoke wraps a handler's exception in a TargetInvocationException, so
                // exceptionHandler gets that wrapper with the real exception as InnerException. If
                // exceptionHandler throws, the loop stops and later handlers are skipped.
                exceptionHandler(exception);
            }
        }
    }

    public static void SafeInvoke<T>(this Action<T>? action, T argument, Action<Exception> exceptionHandler)
    {
        if(action == null) return;

        foreach(var @delegate in action.GetInvocationList())
        {
            try
            {
                @delegate?.DynamicInvoke(argument);
            }
            catch(Exception exception)
            {
                exceptionHandler(exception);
            }
        }
    }

    public static void SafeInvoke(this EventHandler? action, object sender, Action<Exception> exceptionHandler)
    {
        if(action == null) return;

        // Every handler of this overload gets EventArgs.Empty.
        var eventArgs = EventArgs.Empty;

        foreach(var @delegate in action.GetInvocationList())
        {
            try
            {
                @delegate?.DynamicInvoke(sender, eventArgs);
            }
            catch(Exception exception)
            {
                exceptionHandler(exception);
            }
        }
    }

    public static void SafeInvoke<TEventArgs>(
        this EventHandler<TEventArgs>? action,
        object sender,
        TEventArgs eventArgs,
        Action<Exception> exceptionHandler)
    {
        if(action == null) return;

        foreach(var @delegate in action.GetInvocationList())
        {
            try
            {
                @delegate?.DynamicInvoke(sender, eventArgs);
            }
            catch(Exception exception)
            {
                exceptionHandler(exception);
            }
        }
    }
}
