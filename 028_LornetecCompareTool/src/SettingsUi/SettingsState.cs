/*
 * A notification hub shared by the settings screens. Callers invoke the Trigger methods, and each
 * one raises its matching event to subscribers; the class stores no setting values itself. Each
 * Trigger method does nothing when its event has no subscribers. Disposing does not clear
 * subscriptions, because the protected Dispose overload is empty and exists for subclasses to
 * override.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using Lornetec.CompareRunner;

namespace Lornetec.CompareTool.SettingsUi
{
    public class SettingsState : ObservableObject, IDisposable
    {
        public event EventHandler? SettingsChanged;
        public event EventHandler<DefaultOcrChangedEventArgs>? DefaultOcrChanged;
        public event EventHandler? RedlineProfilesChanged;
        public event EventHandler<string>? DefaultRedlineProfileChanged;
        public event EventHandler<string>? ExternalSettingChanged;

        public void TriggerSettingsChanged()
        {
            SettingsChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            // Follows the standard dispose pattern; the overridable Dispose(bool) is where
            // subclasses release resources.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <inheritdoc cref="IDisposable.Dispose()"/>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Wraps the chosen option in DefaultOcrChangedEventArgs so handlers read it from
        /// NewOption.
        /// </summary>
        public void TriggerDefaultOcrChanged(OcrUiOption selected)
        {
            DefaultOcrChanged?.Invoke(this, new DefaultOcrChangedEventArgs(selected));
        }

        /// <summary>
        /// The profile name itself is the event argument.
        /// </summary>
        public void TriggerDefaultRedlineProfileChanged(string profileName)
        {
            DefaultRedlineProfileChanged?.Invoke(this, profileName);
        }

        public void TriggerRedlineProfilesChanged()
        {
            RedlineProfilesChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// stateKey is passed through unchanged so handlers can tell which outside setting changed.
        /// </summary>
        public void TriggerExternalSettingChanged(string stateKey)
        {
            ExternalSettingChanged?.Invoke(this, stateKey);
        }
    }

    /// <summary>
    /// Immutable event data: the option is fixed at construction and exposed read-only.
    /// </summary>
    public class DefaultOcrChangedEventArgs : EventArgs
    {
        private readonly OcrUiOption _newOption;

        public DefaultOcrChangedEventArgs(OcrUiOption newOption)
        {
            _newOption = newOption;
        }

        public OcrUiOption NewOption => _newOption;
    }
}
