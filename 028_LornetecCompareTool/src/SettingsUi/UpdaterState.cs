/*
 * Tracks whether an update is in progress and reports each real change twice: through
 * PropertyChanged for bindings and as a StateChange on an observable stream. Setting the current
 * value again reports nothing. Disposing releases the subject behind the stream.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

using CommunityToolkit.Mvvm.ComponentModel;

using Lornetec.CompareTool.ComparisonDisplay;


namespace Lornetec.CompareTool.SettingsUi
{
    public class UpdaterState : ObservableObject, IDisposable
    {
        /// <summary>
        /// Backs StateChanges; exposed only through AsObservable, so subscribers cannot push values
        /// into it.
        /// </summary>
        private readonly Subject<StateChange> _stateChanges;
        private bool _isUpdateInProgress;

        public UpdaterState()
        {
            _stateChanges = new Subject<StateChange>();
        }

        /// <summary>
        /// Every change of a property emits a <see cref="StateChange"/>.
        /// </summary>
        public IObservable<StateChange> StateChanges => _stateChanges.AsObservable();

        public bool IsUpdateInProgress
        {
            get => _isUpdateInProgress;
            set
            {
                // Equal values return early, so neither notification fires.
                if (_isUpdateInProgress == value)
                {
                    return;
                }

                _isUpdateInProgress = value;
                OnPropertyChanged(nameof(IsUpdateInProgress));
                // Emitted after the field is stored, so subscribers reading the property see the
                // new value.
                _stateChanges.OnNext(new StateChange { PropertyName = nameof(IsUpdateInProgress), NewValue = value });
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _stateChanges.Dispose();
            }
        }
    }
}
