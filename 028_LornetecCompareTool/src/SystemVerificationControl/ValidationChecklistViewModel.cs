/*
 * Models a checklist of steps for the UI. Each step raises change notifications, and it re-raises
 * the derived IsSuccess and IsLearnMoreVisible whenever a field they depend on changes. The
 * checklist view model owns the Steps collection and drives progress through CurrentStepIndex:
 * every earlier step becomes completed, and the step at the index becomes in progress. IsFailed,
 * Status, Name and LearnMoreUrl are never set here and must be assigned by the caller.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Lornetec.CompareTool.SystemVerificationControl
{
    public class ValidationChecklistStep : ObservableObject
    {
        private bool _IsCompleted;
        public bool IsCompleted
        {
            get => _IsCompleted;
            set
            {
                if (value == _IsCompleted)
                {
                    return;
                }
                _IsCompleted = value;
                OnPropertyChanged(nameof(IsCompleted));
                OnPropertyChanged(nameof(IsSuccess));
            }
        }

        private bool _IsInProgress;
        public bool IsInProgress
        {
            get => _IsInProgress;
            set
            {
                if (value == _IsInProgress)
                {
                    return;
                }
                _IsInProgress = value;
                OnPropertyChanged(nameof(IsInProgress));
                OnPropertyChanged(nameof(IsSuccess));
            }
        }

        /// <summary>
        /// Because this is derived, each of the three setters it reads raises it too. For example,
        /// a step that is completed and failed reports false.
        /// </summary>
        public bool IsSuccess => !IsFailed && !IsInProgress && IsCompleted;

        private bool _IsFailed;
        public bool IsFailed
        {
            get => _IsFailed;
            set
            {
                if (value == _IsFailed)
                {
                    return;
                }
                _IsFailed = value;
                OnPropertyChanged(nameof(IsFailed));
                OnPropertyChanged(nameof(IsSuccess));
            }
        }

        private string _Status;
        public string Status
        {
            get => _Status;
            set
            {
                if (value == _Status)
                {
                    return;
                }
                _Status = value;
                OnPropertyChanged(nameof(Status));
            }
        }

        private string _Name;
        public string Name
        {
            get => _Name;
            set
            {
                if (value == _Name)
                {
                    return;
                }
                _Name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        private string _LearnMoreUrl;
        public string LearnMoreUrl
        {
            get => _LearnMoreUrl;
            set
            {
                if (value == _LearnMoreUrl)
                {
                    return;
                }
                _LearnMoreUrl = value;
                OnPropertyChanged(nameof(LearnMoreUrl));
                OnPropertyChanged(nameof(IsLearnMoreVisible));
            }
        }

        /// <summary>
        /// A null or empty URL gives false.
        /// </summary>
        public bool IsLearnMoreVisible => !string.IsNullOrEmpty(LearnMoreUrl);

        /// <summary>
        /// Each read of this property builds a new command instance.
        /// </summary>
        public RelayCommand OpenHelpArticleCmd => new(OpenHelpArticle);

        private void OpenHelpArticle()
        {
            // UseShellExecute lets the OS open the URL with its default handler; a URL cannot be
            // started as an executable.
            var startInfo = new ProcessStartInfo(LearnMoreUrl)
            {
                UseShellExecute = true
            };
            Process.Start(startInfo);
        }

    }

    public class ValidationChecklistViewModel : ObservableRecipient
    {
        public ObservableCollection<ValidationChecklistStep> Steps { get; }

        private int _CurrentStepIndex;
        public int CurrentStepIndex
        {
            get => _CurrentStepIndex;
            set
            {
                // SetProperty returns false when the value is unchanged, so assigning the same
                // index again does not recompute states. Steps added later stay untouched until
                // the index changes.
                bool changed = SetProperty(ref _CurrentStepIndex, value);
                if (changed)
                {
                    UpdateStepStates(value);
                }
            }
        }

        /// <summary>
        /// Example with 4 steps and i = 2: steps 0 and 1 are completed, step 2 is in progress, and
        /// step 3 is neither. An i of Count or more marks all steps completed with none in
        /// progress. IsFailed is left as it was.
        /// </summary>
        private void UpdateStepStates(int i)
        {
            for (int x = 0; x < Steps.Count; x++)
            {
                Steps[x].IsCompleted = x < i;
                Steps[x].IsInProgress = x == i;
            }
        }

        public ValidationChecklistViewModel()
        {
            // Steps has no setter, so bindings keep this single collection and callers fill it in
            // place.
            Steps = new ObservableCollection<ValidationChecklistStep>();
        }
    }
}
