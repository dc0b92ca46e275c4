/*
 * Holds the items of the selection dialog and keeps at most two checked. Each item added to
 * Sources gets a handler for its property changes, and removed items lose it. Checking an item
 * re-checks the count, unchecks extras and refreshes CanSubmit. Submit records success and
 * broadcasts the close message to the window.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;

using Lornetec.CompareTool.CustomControls;
using Lornetec.Utilities.NetStandard.Extensions;


namespace Lornetec.CompareTool.CompareSelector.MultipleFilesInput
{
    public class SelectFromMultipleFilesViewModel : LornetecViewModelBase
    {
        private MultiSelectItem? _lastSelected;

        public SelectFromMultipleFilesViewModel(IWindowConfigurationProvider windowConfigurationProvider) : base(windowConfigurationProvider)
        {
            Sources = new ObservableCollection<MultiSelectItem>();
            // Subscribing before any item is added lets the NewItems branch hook every item.
            Sources.CollectionChanged += Sources_CollectionChanged;
        }

        private void Sources_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems is not null)
            {
                foreach (MultiSelectItem item in e.NewItems)
                {
                    item.PropertyChanged += MultiSelectItem_PropertyChanged;
                }
            }

            if (e.OldItems is not null)
            {
                foreach (MultiSelectItem item in e.OldItems)
                {
                    item.PropertyChanged -= MultiSelectItem_PropertyChanged;
                }
            }
        }

        private void MultiSelectItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MultiSelectItem.IsChecked))
            {
                var changedMultiSelectItem = (MultiSelectItem) sender;
                UpdateIsEnabledForItems(changedMultiSelectItem);
            }
        }

        private int CheckedCount => Sources.Count(item => item.IsChecked);

        /// <summary>
        /// Example: check A (last = A), then B (count 2, last = B), then C: count is 3, so every
        /// item except C and B is unchecked, leaving B and C. Unchecking A re-enters this method,
        /// which then only refreshes CanSubmit.
        /// </summary>
        private void UpdateIsEnabledForItems(MultiSelectItem clickedItem)
        {
            if (clickedItem.IsChecked)
            {
                if (CheckedCount > 2)
                {
                    // Filters out the clicked item and the previously last selected one, then
                    // unchecks the rest.
                    Sources.Where(i => !i.IsAnyOf(clickedItem, _lastSelected)).ForEach(i => i.IsChecked = false);
                }

                _lastSelected = clickedItem;
            }

            // Raised on every IsChecked change, including unchecks, so the submit button follows
            // the count.
            OnPropertyChanged(nameof(CanSubmit));
        }

        /// <summary>
        /// List of select items representing all files.
        /// </summary>
        public ObservableCollection<MultiSelectItem> Sources { get; }

        /// <summary>
        /// Submit is allowed only if one or two files are selected.
        /// </summary>
        public bool CanSubmit
        {
            get
            {
                var checkedCount = CheckedCount;
                return checkedCount > 0 && checkedCount < 3;
            }
        }


        /// <summary>
        /// Command for Submit button.
        /// </summary>
        public IRelayCommand SubmitCmd => new RelayCommand(Submit);


        /// <summary>
        /// Read by the dialog service after the window closes to decide whether to return a
        /// selection.
        /// </summary>
        public bool Success { get; set; }

        private void Submit()
        {
            Success = true;
            // Closes the dialog by message; every registered selection window receives it.
            WeakReferenceMessenger.Default.Send(new CloseSelectFromMultipleFilesWindowMessage());
        }
    }
}
