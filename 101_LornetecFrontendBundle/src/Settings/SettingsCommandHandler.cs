using System;
using log4net;
using Newtonsoft.Json.Linq;

namespace Lornetec.FrontendBundle.Settings
{
    /// <summary>
    /// Handles scroll and layout commands from the Settings frontend bundle.
    /// Apps subscribe to events to implement scroll behavior and layout adjustments.
    /// </summary>
    public class SettingsCommandHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType);

        /// <summary>
        /// Fired when user scrolls with mouse wheel.
        /// Contains deltaY (positive = scroll down, negative = scroll up).
        /// </summary>
        public event EventHandler<double> OnWheelEvent;

        /// <summary>
        /// Fired when content height changes (e.g., expanding/collapsing tabs).
        /// Contains the new content height in pixels after CSS zoom compensation.
        /// </summary>
        public event EventHandler<double> OnContentHeightChanged;

        /// <summary>
        /// Handle incoming commands from the Settings frontend bundle.
        /// Call this from TransportHost's command handler chain.
        /// </summary>
        /// <param name="name">Command name (e.g., "scroll.wheel", "layout.contentHeightChanged")</param>
        /// <param name="payload">Command payload</param>
        /// <returns>True if command was handled, false otherwise</returns>
        public bool HandleCommand(string name, JToken payload)
        {
            // Returns false for unhandled names so the transport can pass them on.
            if (string.IsNullOrEmpty(name))
                return false;

            switch (name)
            {
                case "scroll.wheel":
                    // A missing payload or deltaY yields 0, which is still raised as a wheel
                    // event.
                    var deltaY = payload?["deltaY"]?.ToObject<double>() ?? 0;
                    Log.Debug($"Wheel event: deltaY={deltaY}");
                    OnWheelEvent?.Invoke(this, deltaY);
                    return true;

                case "layout.contentHeightChanged":
                    // Payload is the bare number, not an object; a missing payload yields 0.
                    var height = payload?.ToObject<double>() ?? 0;
                    Log.Debug($"Content height changed: {height}");
                    OnContentHeightChanged?.Invoke(this, height);
                    return true;
            }

            return false;
        }
    }
}
