/*
 * Backs a dialog where the user ticks which comparison outputs to export. It has four independent
 * check flags, a tri-state "all" value and an export button enabled while any flag is set. The
 * header and button texts switch between email and iManage wording depending on the isDms flag
 * given at construction. Export marks the dialog accepted and Cancel does not. Both then raise
 * CloseWindowEventHandler, so the owner reads IsAccepted and the flags after the dialog closes.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.Input;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.CustomControls;
using Lornetec.CompareTool.MvvmWizard;
using Lornetec.ExceptionHandling;
using Lornetec.Json;
using System.Windows;
using Autofac;
using Lornetec.CompareTool.CompareSelector.RecentDocuments;
using Lornetec.CompareTool.ComparisonDisplay.EmailShare;
using Lornetec.CompareTool.CompareSelector.MultiplePairsUi;
using Lornetec.CompareTool.Ipc.NamedPipe;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.CompareTool.ComparisonDisplay.EmailShare
{
    public class ExportSelectionViewModel : LornetecViewModelBase
    {
        private bool _isHighlightedLeftChecked;
        private bool _isHighlightedRightChecked;
        private bool _isSbsChecked;
        private bool _isSingleDocChecked;

        /// <summary>
        /// Raised by both commands to ask the view to close; when no handler is attached, nothing
        /// is raised.
        /// </summary>
        public EventHandler CloseWindowEventHandler;
        private bool _isDms;
        public bool IsDms
        {
            get => _isDms;
            private set => _isDms = value;
        }

        public string WindowHeaderText
        {
            get
            {
                if (!IsDms)
                {
                    return "Email comparison outputs";
                }

                return "Save comparison outputs in iManage";
            }
        }

        /// <summary>
        /// Tri-state value for a "select all" box: true when All() holds over the four flags, null
        /// when at least one is set otherwise, false when none are.
        /// </summary>
        public bool? IsAllChecked
        {
            get
            {
                bool[] areAllChecked = { _isHighlightedLeftChecked, _isHighlightedRightChecked, _isSbsChecked, _isSingleDocChecked };
                if (areAllChecked.All())
                {
                    return true;
                }

                if (areAllChecked.Any(o => o == true))
                {
                    return null;
                }
                return false;
            }
            set
            {
                // Null, as a three-state box can send, counts as false and clears every flag; each
                // property setter raises its own notifications.
                IsHighlightedLeftChecked = IsHighlightedRightChecked = IsSbsChecked = IsSingleDocChecked = value != null ? value.Value : false;
                // Raised here as well because when no flag actually changes, none of the setters
                // notify, and the box would keep showing the value just set, such as null, instead
                // of the computed one.
                OnPropertyChanged(nameof(IsAllChecked));
            }
        }

        public bool IsHighlightedLeftChecked
        {
            get => _isHighlightedLeftChecked;
            set
            {
                // An equal value returns early with no notification; otherwise the flag, the
                // export button state and the "all" value are all refreshed.
                if (value == _isHighlightedLeftChecked) return;
                _isHighlightedLeftChecked = value;
                OnPropertyChanged(nameof(IsHighlightedLeftChecked));
                OnPropertyChanged(nameof(ExportButtonEnabled));
                OnPropertyChanged(nameof(IsAllChecked));
            }
        }

        public bool IsHighlightedRightChecked
        {
            get => _isHighlightedRightChecked;
            set
            {
                if (value == _isHighlightedRightChecked) return;
                _isHighlightedRightChecked = value;
                OnPropertyChanged(nameof(IsHighlightedRightChecked));
                OnPropertyChanged(nameof(ExportButtonEnabled));
                OnPropertyChanged(nameof(IsAllChecked));
            }
        }

        public bool IsSbsChecked
        {
            get => _isSbsChecked;
            set
            {
                if (value == _isSbsChecked) return;
                _isSbsChecked = value;
                OnPropertyChanged(nameof(IsSbsChecked));
                OnPropertyChanged(nameof(ExportButtonEnabled));
                OnPropertyChanged(nameof(IsAllChecked));
            }
        }

        public bool IsSingleDocChecked
        {
            get => _isSingleDocChecked;
            set
            {
                if (value == _isSingleDocChecked) return;
                _isSingleDocChecked = value;
                OnPropertyChanged(nameof(IsSingleDocChecked));
                OnPropertyChanged(nameof(ExportButtonEnabled));
                OnPropertyChanged(nameof(IsAllChecked));
            }
        }

        /// <summary>
        /// True while at least one output is selected.
        /// </summary>
        public bool ExportButtonEnabled
        {
            get => _isHighlightedLeftChecked || _isHighlightedRightChecked || _isSbsChecked || _isSingleDocChecked;
        }

        public string ExportButtonContent
        {
            get
            {
                if (!IsDms)
                {
                    return "Create email";
                }

                return "iManage Save";
            }
        }

        public RelayCommand ExportCommand
        {
            // A new command object is created on each read.
            get { return new RelayCommand(Export); }
        }

        private bool _isAccepted;

        /// <summary>
        /// Stays false unless Export ran.
        /// </summary>
        public bool IsAccepted
        {
            get => _isAccepted;
            private set => _isAccepted = value;
        }


        public RelayCommand CancelCommand => new RelayCommand(() => Cancel());

        private void Cancel()
        {
            Close();
        }

        private void Close()
        {
            CloseWindowEventHandler?.Invoke(this, EventArgs.Empty);
        }

        public ExportSelectionViewModel(IWindowConfigurationProvider windowConfigurationProvider,
            bool isDms = false) : base(windowConfigurationProvider)
        {
            IsDms = isDms;
        }

        private void Export()
        {
            // IsAccepted is set before closing, so it is already true when the owner reacts to the
            // close.
            IsAccepted = true;
            Close();
        }
    }
}
