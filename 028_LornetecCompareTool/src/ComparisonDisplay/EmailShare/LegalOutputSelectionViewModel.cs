/*
 * Backs a dialog for choosing which legal outputs to export: a tracked-changes comparison, PDF and
 * DOCX redlines, and the original and revised documents. Each flag's setter notifies its own
 * change and ExportButtonEnabled, which stays true while any flag is set. The texts switch between
 * email and iManage wording based on IsDms. IsDms is static, so every instance reads the value
 * passed to the latest constructor call. Export sets IsAccepted and then, like Cancel, invokes
 * CloseWindowEventHandler.
 */
using System;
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

namespace Lornetec.CompareTool.ComparisonDisplay.EmailShare
{
    public class LegalOutputSelectionViewModel : LornetecViewModelBase
    {
        public EventHandler CloseWindowEventHandler;
        private static bool _isDms;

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

        public static bool IsDms
        {
            get => _isDms;
            private set => _isDms = value;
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

        private bool _isTrackedChangesComparisonChecked;

        public bool IsTrackedChangesComparisonChecked
        {
            get => _isTrackedChangesComparisonChecked;
            set
            {
                // Same pattern in each setter: an equal value returns early with no notification;
                // otherwise the flag and the export button state are refreshed.
                if (value == _isTrackedChangesComparisonChecked) return;
                _isTrackedChangesComparisonChecked = value;
                OnPropertyChanged(nameof(IsTrackedChangesComparisonChecked));
                OnPropertyChanged(nameof(ExportButtonEnabled));
            }
        }

        private bool _isPdfRedlineComparisonChecked;

        public bool IsPdfRedlineComparisonChecked
        {
            get => _isPdfRedlineComparisonChecked;
            set
            {
                if (value == _isPdfRedlineComparisonChecked) return;
                _isPdfRedlineComparisonChecked = value;
                OnPropertyChanged(nameof(IsPdfRedlineComparisonChecked));
                OnPropertyChanged(nameof(ExportButtonEnabled));
            }
        }

        private bool _isDocxRedlineComparisonChecked;

        public bool IsDocxRedlineComparisonChecked
        {
            get => _isDocxRedlineComparisonChecked;
            set
            {
                if (value == _isDocxRedlineComparisonChecked) return;
                _isDocxRedlineComparisonChecked = value;
                OnPropertyChanged(nameof(IsDocxRedlineComparisonChecked));
                OnPropertyChanged(nameof(ExportButtonEnabled));
            }
        }

        private bool _isRevisedDocumentChecked;

        public bool IsRevisedDocumentChecked
        {
            get => _isRevisedDocumentChecked;
            set
            {
                if (value == _isRevisedDocumentChecked) return;
                _isRevisedDocumentChecked = value;
                OnPropertyChanged(nameof(IsRevisedDocumentChecked));
                OnPropertyChanged(nameof(ExportButtonEnabled));
            }
        }

        private bool _isOriginalDocumentChecked;

        public bool IsOriginalDocumentChecked
        {
            get => _isOriginalDocumentChecked;
            set
            {
                if (value == _isOriginalDocumentChecked) return;
                _isOriginalDocumentChecked = value;
                OnPropertyChanged(nameof(IsOriginalDocumentChecked));
                OnPropertyChanged(nameof(ExportButtonEnabled));
            }
        }

        public bool ExportButtonEnabled
        {
            // True when at least one of the five outputs is chosen.
            get => IsTrackedChangesComparisonChecked || IsDocxRedlineComparisonChecked ||
                   IsOriginalDocumentChecked || IsPdfRedlineComparisonChecked || IsRevisedDocumentChecked;
        }

        public RelayCommand ExportCommand
        {
            // A new command object is created on each read.
            get { return new RelayCommand(Export); }
        }

        public RelayCommand CancelCommand => new RelayCommand(() => Cancel());

        private void Cancel()
        {
            Close();
        }

        private void Close()
        {
            // Called without a null check, so a handler must be attached to
            // CloseWindowEventHandler before Cancel or Export runs, or this throws a
            // NullReferenceException.
            CloseWindowEventHandler.Invoke(this, EventArgs.Empty);
        }

        public LegalOutputSelectionViewModel(IWindowConfigurationProvider windowConfigurationProvider,
            bool isDms = false) : base(windowConfigurationProvider)
        {
            IsDms = isDms;
        }

        private void Export()
        {
            // Set before closing, so the owner sees the acceptance when the close arrives.
            IsAccepted = true;
            Close();
        }
    }
}
