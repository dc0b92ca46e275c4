/*
 * Receives calls coming back from the frontend and relays them to host callbacks. ApplicationReady
 * fires the public OnApplicationReady hook and then the constructor-supplied ready action.
 * ApplicationException passes its message to OnApplicationException, and subclasses decide what
 * happens when a request finishes.
 */
using System;
using System.Reflection;
using log4net;

namespace Lornetec.FrontendBundle
{
    public abstract class AbstractBridgeFrom
    {
        protected static readonly ILog Log;
        public Action OnApplicationReady;
        private Action _onEmitReady;
        public Action<string> OnApplicationException;

        /// <summary>
        /// A null action is simply not stored, so ApplicationReady skips it through the
        /// null-conditional invoke.
        /// </summary>
        protected AbstractBridgeFrom(Action OnEmitReady)
        {
            if (OnEmitReady != null)
            {
                _onEmitReady = OnEmitReady;
            }
        }

        public void ApplicationReady(bool value)
        {
            Log.Info($"ApplicationReady called with: {value}");
            OnApplicationReady?.Invoke();
            _onEmitReady?.Invoke();
        }

        public void ApplicationException(string value)
        {
            Log.Info($"ApplicationException called with: {value}");
            OnApplicationException?.Invoke(value);
        }

        static AbstractBridgeFrom()
        {
            Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        }

        public abstract void RequestComplete(string requestId, System.Collections.Generic.List<object> data);
    }
}
