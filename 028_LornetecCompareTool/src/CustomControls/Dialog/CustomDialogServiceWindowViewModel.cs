/*
 * Backs a custom message dialog. The constructor turns the MessageBoxButton and MessageBoxImage
 * arguments into button visibility flags, captions and one icon flag. It also fills contact
 * placeholders in the message from desktop settings and sets up an optional help link and
 * don't-show-again checkbox. The Accept, No and Cancel commands record the result in IsAccepted as
 * true, false or left null, then raise CloseWindowEventHandler. Property setters raise
 * PropertyChanged for bound views, and some skip this when the value is unchanged.
 */
namespace Lornetec.CompareTool.CustomControls.Dialog
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Windows;

    using Lornetec.Culture;
    using Lornetec.Utilities.NetFramework.Windows;
    using Lornetec.WPF;
    using Configuration;

    public class CustomDialogServiceWindowViewModel : LornetecViewModelBase
    {
        private readonly IDesktopSettingsProvider desktopSettingsProvider; 
        private string _OkButtonText;
        private string _CancelButtonText;
        private string _NoButtonText;
        private string _MsgText;
        /// <summary>
        /// Stays null until Accept or No runs. Cancel closes without setting it, so null means
        /// neither Accept nor No was chosen.
        /// </summary>
        private bool? _IsAccepted;
        /// <summary>
        /// Close invokes this directly, so it has to be assigned before any of the three commands
        /// runs.
        /// </summary>
        public EventHandler CloseWindowEventHandler;
        private bool _IsCancelButtonVisible;
        private bool _IsNoButtonVisible;
        private bool _IsQuestionButtonVisible;
        private bool _IsInfoButtonVisible;
        private bool _IsWarnButtonVisible;
        private bool notShowAgainValue;
        private bool notShowAgainVisible;
        private string notShowAgainMsg;
        private string helpUrl;

        public CustomDialogServiceWindowViewModel(
            MessageBoxButton button,
            MessageBoxImage image,
            string msg,
            IWindowConfigurationProvider windowConfigurationProvider,
            IDesktopSettingsProvider desktopSettingsProvider,
            string okButtonText = null,
            string noButtonText = null,
            bool notShowAgainVisible = false,
            string notShowAgainCustomMsg = null,
            string helpArtUrl = null) 
            : base(windowConfigurationProvider)
        {
            // Backing fields are seeded directly, without change notifications, so the default
            // captions and texts hold before the button branches below override some of them
            // through the notifying setters.
            this._OkButtonText = Shared.Ok;
            this._CancelButtonText = Shared.Cancel;
            this._NoButtonText = Shared.No;
            // This formatted default is replaced by the placeholder-built message at the end of
            // the constructor.
            this._MsgText = string.Format(CultureInfo.CurrentCulture, Messages.Error_ComparisonLaunch_Unknown_Format, "{{CONTACT_PLACEHORDER}}");
            this.notShowAgainMsg = Messages.Dialog_DontShowAgain;

            // For YesNo the No caption goes on the Cancel button, so choosing it runs
            // CancelCommand and leaves IsAccepted null. okButtonText and noButtonText are used
            // only when not blank.
            if (button == MessageBoxButton.YesNo)
            {
                this.IsCancelButtonVisible = true;
                this.OkButtonText = string.IsNullOrWhiteSpace(okButtonText) ? Shared.Yes : okButtonText;
                this.CancelButtonText = string.IsNullOrWhiteSpace(noButtonText) ? Shared.No : noButtonText;
            }

            // For YesNoCancel a separate No button appears and sets IsAccepted to false, while the
            // Cancel caption keeps its default. Any other button value leaves both extra buttons
            // hidden.
            if (button == MessageBoxButton.YesNoCancel)
            {
                this.IsCancelButtonVisible = true;
                this.IsNoButtonVisible = true;
                this.OkButtonText = string.IsNullOrWhiteSpace(okButtonText) ? Shared.Yes : okButtonText;
                this.NoButtonText = string.IsNullOrWhiteSpace(noButtonText) ? Shared.No : noButtonText;
            }

            if (!string.IsNullOrWhiteSpace(notShowAgainCustomMsg))
            {
                this.NotShowAgainMsg = notShowAgainCustomMsg;
            }

            // Must be stored before the message is built below, because that step reads the
            // contact info setting from it.
            this.desktopSettingsProvider = desktopSettingsProvider;

            this.HelpArtUrl = helpArtUrl;
            // Exactly one icon flag is set. Question and Information map to their own flags, and
            // every other image value, including None, falls to the warning flag.
            if (image == MessageBoxImage.Question)
            {
                this.IsQuestionButtonVisible = true;
            }
            else if (image == MessageBoxImage.Information)
            {
                this.IsInfoButtonVisible = true;
            }
            else
            {
                this.IsWarnButtonVisible = true;
            }

            // Placeholders in msg are filled from the configured contact info, or from a fixed
            // fallback contact when that setting is null.
            this.MsgText = DialogPlaceholder.BuildContentWithPlaceholders(msg, this.desktopSettingsProvider.CustomErrorContactInfoSetting ?? "support@vendor.example");
            // Written to the field directly, so no change notification is raised during
            // construction.
            this.notShowAgainVisible = notShowAgainVisible;
        }

        public String HelpArtUrl
        {
            get
            {
                return this.helpUrl;
            }

            // Also raises HelpRedirectVisible, because that property is derived from this URL and
            // has no setter of its own.
            set
            {
                if (value == this.helpUrl)
                {
                    return;
                }

                this.helpUrl = value;
                this.OnPropertyChanged("HelpArtUrl");
                this.OnPropertyChanged("HelpRedirectVisible");
            }
        }

        /// <summary>
        /// True only for a URL with non-whitespace content.
        /// </summary>
        public bool HelpRedirectVisible
        {
            get
            {
                return !string.IsNullOrWhiteSpace(this.HelpArtUrl);
            }
        }

        /// <summary>
        /// A new command is created on every read, and the same holds for the Accept, Cancel and No
        /// commands.
        /// </summary>
        public SafeCommand OnLinkClickCommand
        {
            get
            {
                return new SafeCommand(_ => this.HelpLinkClicked(), _ => true);
            }
        }

        private void HelpLinkClicked()
        {
            if (this.HelpArtUrl != null)
            {
                // UseShellExecute hands the URL to the shell, which opens it with the default
                // associated handler, such as a browser.
                System.Diagnostics.Process.Start(new ProcessStartInfo { FileName = this.HelpArtUrl, UseShellExecute = true });
            }
        }

        public bool? IsAccepted
        {
            get { return this._IsAccepted; }
        }


        public bool IsCancelButtonVisible
        {
            get { return this._IsCancelButtonVisible; }
            set
            {
                this._IsCancelButtonVisible = value;
                base.OnPropertyChanged();
            }
        }

        public bool IsNoButtonVisible
        {
            get { return this._IsNoButtonVisible; }
            set
            {
                this._IsNoButtonVisible = value;
                base.OnPropertyChanged();
            }
        }


        public string OkButtonText
        {
            get { return this._OkButtonText; }
            set
            {
                this._OkButtonText = value;
                base.OnPropertyChanged();
            }
        }

        public string MsgText
        {
            get { return this._MsgText; }
            set
            {
                this._MsgText = value;
                base.OnPropertyChanged();
            }
        }

        public string NotShowAgainMsg
        {
            get
            {
                return this.notShowAgainMsg;
            }

            set
            {
                if (value == this.notShowAgainMsg)
                {
                    return;
                }

                this.notShowAgainMsg = value;
                this.OnPropertyChanged("NotShowAgainMsg");
            }
        }

        public string CancelButtonText
        {
            get { return this._CancelButtonText; }
            set
            {
                this._CancelButtonText = value;
                this.OnPropertyChanged();
            }
        }

        public string NoButtonText
        {
            get { return this._NoButtonText; }
            set
            {
                this._NoButtonText = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Checkbox state whose setter notifies only on a real change.
        /// </summary>
        public bool NotShowAgain
        {
            get
            {
                return this.notShowAgainValue;
            }

            set
            {
                if (value == this.notShowAgainValue)
                {
                    return;
                }

                this.notShowAgainValue = value;
                this.OnPropertyChanged("NotShowAgain");
            }
        }

        public bool NotShowAgainVisible
        {
            get
            {
                return this.notShowAgainVisible;
            }

            set
            {
                if (value == this.notShowAgainVisible)
                {
                    return;
                }

                this.notShowAgainVisible = value;
                this.OnPropertyChanged("NotShowAgainVisible");
            }
        }

        public SafeCommand AcceptCommand
        {
            get { return new SafeCommand(_ => this.Accept(), _ => true); }
        }

        public SafeCommand CancelCommand
        {
            get { return new SafeCommand(_ => this.Close(), _ => true); }
        }

        public SafeCommand NoCommand
        {
            get { return new SafeCommand(_ => this.No(), _ => true); }
        }

        public bool IsQuestionButtonVisible
        {
            get
            {
                return this._IsQuestionButtonVisible;
            }

            set
            {
                this._IsQuestionButtonVisible = value;
                this.OnPropertyChanged("IsQuestionButtonVisible");
            }
        }

        public bool IsInfoButtonVisible
        {
            get
            {
                return this._IsInfoButtonVisible;
            }

            set
            {
                this._IsInfoButtonVisible = value;
                this.OnPropertyChanged("IsInfoButtonVisible");
            }
        }

        public bool IsWarnButtonVisible
        {
            get
            {
                return this._IsWarnButtonVisible;
            }

            set
            {
                this._IsWarnButtonVisible = value;
                this.OnPropertyChanged("IsWarnButtonVisible");
            }
        }


        private void Close()
        {
            this.CloseWindowEventHandler.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// IsAccepted is set before Close, so it is already final when the close handler runs.
        /// </summary>
        private void Accept()
        {
            this._IsAccepted = true;
            this.Close();
        }

        private void No()
        {
            this._IsAccepted = false;
            this.Close();
        }
    }
}
