using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.WPF
{
    /// <summary>
    ///     Facilitates tiny, singly-instantiated groups of mutually exclusive
    ///     settings, using MVVM and .NET's DataBinding system to display itself.
    /// </summary>
    /// <typeparam name="T">
    ///     The type of Enum, used as a unique identifier for
    ///     each selectable option.
    /// </typeparam>
    public class ExclusiveSelection<T> : IEnumerable<IExclusiveOption<T>> where T : Enum
    {
        /// <summary>
        /// Invoked on every real change of Selected; a null action here would throw on the first
        /// change.
        /// </summary>
        private readonly Action _onSelectionChanged;
        private readonly T _defaultValue;
        private T _selected;
        private readonly ObservableCollection<ExclusiveOption> _options;

        /// <summary>
        ///     The currently selected option.
        /// </summary>
        public T Selected
        {
            get => _selected;
            set
            {
                // Returning early on an equal value keeps the callback and the per-option
                // notifications from firing when nothing changed, which also stops a two-way
                // binding from looping.
                if (_selected.Equals(value))
                {
                    return;
                }

                // The field is assigned before any notification so that handlers reading Selected
                // or an option's IsSelected see the new value.
                _selected = value;
                _onSelectionChanged();
                // Every option is notified, not just the old and new ones, because each IsSelected
                // getter compares against Selected and any of them may have flipped.
                foreach (var option in _options)
                {
                    option.NotifySelectionChanged();
                }
            }
        }

        /// <inheritdoc cref="IExclusiveOption{T}.DisplayName" />
        public string DisplayName => _options
            .Where(c => c.Value.Equals(_selected))
            .FirstOrDefault()
            ?.DisplayName;

        /// <summary>
        ///     Create an empty selection. Use <c>Add</c> to populate with
        ///     valid options.
        /// </summary>
        /// <param name="defaultValue">
        ///     Returned when no other option is eligible.
        /// </param>
        /// <param name="onSelectionChanged">
        ///     Called whenever selection changes, in
        ///     addition to the custom binding set up on <c>IsSelected</c>.
        ///
        ///     Most commonly, this will be <c>OnPropertyChanged</c>, but other
        ///     scenarios are possible.
        /// </param>
        public ExclusiveSelection(
            T defaultValue,
            Action onSelectionChanged
        )
        {
            _options = new ObservableCollection<ExclusiveOption>();
            // Selected starts at the default even if no option with that value is ever added, in
            // which case DisplayName returns null.
            _selected = _defaultValue = defaultValue;
            _onSelectionChanged = onSelectionChanged;
        }

        /// <summary>
        ///     Create an populated selection.
        /// </summary>
        /// <param name="defaultValue">
        ///     Returned when no other option is eligible.
        /// </param>
        /// <param name="onSelectionChanged">
        ///     Called whenever selection changes, in
        ///     addition to the custom binding set up on <c>IsSelected</c>.
        ///
        ///     Most commonly, this will be <c>OnPropertyChanged</c>, but other
        ///     scenarios are possible.
        /// </param>
        /// <param name="items">
        ///     A collection of tuples representing the unique identifier of
        ///     each option, and the text displayed to indicate to the user
        ///     that it is eligible.
        /// </param>
        public ExclusiveSelection(
            T defaultValue,
            Action onSelectionChanged,
            IEnumerable<(T, string)> items
        )
        : this(defaultValue, onSelectionChanged)
        {
            // Duplicate values are not rejected; options sharing a value report IsSelected
            // together, and DisplayName takes the first.
            items.ForEach(Add);
        }

        /// <inheritdoc cref="ExclusiveSelection{T}(T, Action,
        ///     IEnumerable{ValueTuple{T,string}})" />
        public ExclusiveSelection(
            T defaultValue,
            Action onSelectionChanged,
            params (T, string)[] items
        )
        : this(defaultValue, onSelectionChanged)
        {
            items.ForEach(Add);
        }

        /// <summary>
        ///     Resets <c>Selected</c> to the value
        ///     provided as the <c>defaultValue</c> when
        ///     the collection was created.
        /// </summary>
        public void SelectDefault()
        {
            Selected = _defaultValue;
        }

        /// <summary>
        ///     Adds an option.
        /// </summary>
        /// <param name="option">The option to add.</param>
        public void Add((T, string) option)
        {
            _options.Add(new ExclusiveOption(this, option.Item1, option.Item2));
        }

        /// <summary>
        ///     Iterates over the collection created thus far.
        /// </summary>
        public IEnumerator<IExclusiveOption<T>> GetEnumerator()
        {
            return _options.GetEnumerator();
        }


        #region EXPLICIT_STUFF
        #region FROM_IEnumerator
        /// <summary>
        ///     Iterates over the collection created thus far.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion

        #endregion

        /// <summary>
        /// One option bound to a single control; it keeps no selection state of its own and reads
        /// it from the owning collection.
        /// </summary>
        private sealed class ExclusiveOption : IExclusiveOption<T>, INotifyPropertyChanged
        {
            private readonly ExclusiveSelection<T> _collection;
            private readonly T _value;
            private readonly string _displayName;


            /// <summary>
            ///     Marks this instance as the one corresponding to the selected
            ///     value, or, when cleared while selected, resets the entire collection to its
            ///     default value.
            /// </summary>
            public bool IsSelected
            {
                get => _collection.Selected.Equals(Value);
                set
                {
                    // Clearing the selected option resets the whole group to the default; clearing
                    // any other option changes nothing.
                    if (!value)
                    {
                        if (IsSelected)
                        {
                            _collection.SelectDefault();
                        }
                        return;
                    }

                    // Setting this goes through Selected, so every sibling option raises
                    // PropertyChanged for IsSelected.
                    _collection.Selected = Value;
                }
            }

            public T Value
            {
                get { return _value; }
                init
                {
                    _value = value;
                }
            }

            public string DisplayName
            {
                get { return _displayName; }
                init
                {
                    _displayName = value;
                }
            }

            public ExclusiveOption(ExclusiveSelection<T> c, T value, string d)
            {
                _collection = c;
                Value = value;
                DisplayName = d;
            }

            /// <summary>
            ///     Raises <c>PropertyChanged</c>; this is not the same as setting <c>IsSelected = true</c>.
            /// </summary>
            internal void NotifySelectionChanged()
            {
                OnPropertyChanged(nameof(IsSelected));
            }
            #region BINDING_SPAGHETTI
            #region FROM_INotifyPropertyChanged
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            ///     Calls <c>PropertyChanged?.Invoke</c>
            /// </summary>
            private void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            #endregion
            #endregion
        }
    }
}
