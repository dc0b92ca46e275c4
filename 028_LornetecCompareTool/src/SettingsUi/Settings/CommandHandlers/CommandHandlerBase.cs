/*
 * Base for settings command handlers. It keeps the transport, settings binder and logger for
 * subclasses, and offers command registration that logs errors and a service lookup that returns
 * null on failure. Subclasses attach their commands in Register, while OnAppReady and DisposeCore
 * are optional hooks that do nothing by default.
 */
using Lornetec.Ioc;
using log4net;
using Newtonsoft.Json.Linq;

namespace Lornetec.CompareTool.SettingsUi.Settings.CommandHandlers;

public abstract class CommandHandlerBase : IDisposable
{
    private readonly WebFrame.Abstractions.Transport.TransportHost _transport;
    private readonly WebFrame.Abstractions.Settings.SettingsBinder _binder;
    private readonly ILog _log;

    protected WebFrame.Abstractions.Transport.TransportHost Transport => _transport;
    protected WebFrame.Abstractions.Settings.SettingsBinder Binder => _binder;
    protected ILog Log => _log;

    protected CommandHandlerBase(
        WebFrame.Abstractions.Transport.TransportHost transport,
        WebFrame.Abstractions.Settings.SettingsBinder binder,
        ILog log)
    {
        _transport = transport;
        _binder = binder;
        _log = log;
    }

    public abstract void Register();

    public virtual void OnAppReady() { }

    public void Dispose()
    {
        DisposeCore();
        GC.SuppressFinalize(this);
    }

    protected virtual void DisposeCore() { }

    protected void OnSafeCommand(string commandName, Action<JToken?> handler)
    {
        _transport.OnCommand(commandName, payload =>
        {
            // The handler's exceptions are logged with the command name and not rethrown; work
            // that the handler queues elsewhere runs outside this try.
            try { handler(payload); }
            catch (Exception ex) { _log.Error($"Command '{commandName}' failed", ex); }
        });
    }

    protected static T? ResolveService<T>() where T : class
    {
        // Any failure from the container is swallowed and returned as null, which is why callers
        // apply ?. to the result.
        try { return IocContainer.Instance.Get<T>(); }
        catch { return null; }
    }
}
