
/*
 * Subscribes to the login and logout events of a login COM object through dynamic binding. Each
 * event is turned into a text block, with both tokens shown only as hidden, and handed to
 * RaiseEventAreaDataChanged; ObjectStateChange subscribers are then notified. The same object is
 * exposed again as IAuthorizationContext.
 */
using NetDocuments.Client.COM;
using NetDocuments.Client.COM.Interfaces;

using System;
using System.Globalization;
using System.Text;
using System.Threading;

namespace Lornetec.Dms.NetDocuments.NdItems;

/// <summary>
/// Provides tool for tracking AuthorizationContext object state changes.
/// Implements binding for AuthorizationContext's events.
/// </summary>
/// <remarks>
/// Since we don't have method to create new instance of AuthorizationContext (link http://sdk.netdocuments.com/authorizationcontext.html)
/// it should be retrieved only from ILoginResult object.
/// </remarks>
public class AuthorizationContextEventsSubscriber : EventsSubscriberBase
{
    private readonly object m_loginCom;
    private Action? m_objectStateChanged;

    public AuthorizationContextEventsSubscriber(object loginCom)
    {
        m_loginCom = loginCom;

        // Events are attached at run time through dynamic binding, so a missing event name only
        // fails here, when the constructor runs.
        dynamic dynLoginCom = loginCom;

        // https://stackoverflow.com/a/16416168
        dynLoginCom.LoginResultEvent += new Action<object, ILoginEventArg>(LoginResultEvent);

        // https://stackoverflow.com/a/16416168
        dynLoginCom.LogoutEvent += new Action<object, ILogoutEventArg>(LogoutEvent);
    }


    public event Action ObjectStateChange
    {
        add
        {
            // Compare-and-swap loop: if another thread changed the handler list between the read
            // and the exchange, the loop retries with the newer list, so concurrent adds never
            // drop a handler.
            var prevHandler = m_objectStateChanged;
            Action? comparand;
            do
            {
                comparand = prevHandler;
                var newHandler = (Action?)Delegate.Combine(comparand, value);
                prevHandler = Interlocked.CompareExchange(
                    ref m_objectStateChanged,
                    newHandler,
                    comparand);
            } while (!ReferenceEquals(prevHandler, comparand));
        }

        remove
        {
            var prevHandler = m_objectStateChanged;
            Action? comparand;
            do
            {
                comparand = prevHandler;
                // Delegate.Remove returns null once the last handler is gone, and leaves the list
                // unchanged if the handler was never added.
                var newHandler = (Action?)Delegate.Remove(comparand, value);
                prevHandler = Interlocked.CompareExchange(
                    ref m_objectStateChanged,
                    newHandler,
                    comparand);
            } while (!ReferenceEquals(prevHandler, comparand));
        }
    }

    /// <summary>
    /// Gets Authorization Context object.
    /// </summary>
    public IAuthorizationContext AuthorizationContext =>
        (IAuthorizationContext)(dynamic)m_loginCom;

    private void RaiseObjectStateChanged()
    {
        // Volatile.Read takes one snapshot of the delegate, so a concurrent remove cannot null it
        // between the check and the call.
        Volatile.Read(ref m_objectStateChanged)?.Invoke();
    }

    private void LoginResultEvent(object sender, ILoginEventArg arg)
    {
        var eventData = new StringBuilder();
        eventData.AppendLine("NdLoginResultEvent");
        eventData.AppendLine(
            CultureInfo.InvariantCulture, $"Result - {(ExtensibilityResult)arg.Result}");
        eventData.AppendLine(
            CultureInfo.InvariantCulture, $"LoginId - {arg.LoginId}");
        eventData.AppendLine(
            CultureInfo.InvariantCulture, $"UserName - {arg.UserName}");
        eventData.AppendLine("RefreshToken - <hidden>");
        eventData.AppendLine("AccessToken - <hidden>");
        eventData.AppendLine(
            CultureInfo.InvariantCulture, $"ExpirationDate - {arg.ExpirationDate}");

        // The event text is raised before the state-change handlers run.
        RaiseEventAreaDataChanged(eventData.ToString());
        RaiseObjectStateChanged();
    }

    private void LogoutEvent(object sender, ILogoutEventArg arg)
    {
        var eventData = new StringBuilder();
        eventData.AppendLine("LogoutEvent");

        RaiseEventAreaDataChanged(eventData.ToString());
        RaiseObjectStateChanged();
    }
}
