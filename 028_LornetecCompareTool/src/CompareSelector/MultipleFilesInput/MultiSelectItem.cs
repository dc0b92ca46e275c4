using System;
using System.Windows.Media;

using CommunityToolkit.Mvvm.ComponentModel;

using Lornetec.Dms.InputFile;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetFramework.Extensions;
using Lornetec.Utilities.NetStandard.Extensions;

#nullable enable


namespace Lornetec.CompareTool.CompareSelector.MultipleFilesInput
{
    /// <summary>
    /// Class representing an item in the multi-compare dialog.
    /// </summary>
    public class MultiSelectItem : ObservableObject
    {
        private bool _isChecked;

        public MultiSelectItem(IInputFile inputFile)
        {
            InputFile = inputFile;
        }

        public IInputFile InputFile { get; }

        /// <summary>
        /// Icon image.
        /// </summary>
        public ImageSource? FileType
        {
            get
            {
                try
                {
                    // Icon lookup goes by file name only. A failure is reported and shows no icon
                    // instead of breaking the list.
                    return InputFile.DisplayFileName.ToString().GetNewIcon();
                }
                catch (Exception e)
                {
                    ExceptionsPubSub.Instance.RequestHandling(e);
                    return null;
                }
            }
        }

        /// <summary>
        /// The name of the file here.
        /// </summary>
        public string DisplayName => InputFile.DisplayFileName.ToString();


        /// <summary>
        /// Indicates it the file has been selected or not.
        /// </summary>
        public bool IsChecked
        {
            get => _isChecked;
            set => SetProperty(ref _isChecked, value);
        }

        /// <summary>
        /// Unsupported file types are shown, but the user cannot check them.
        /// </summary>
        public bool CanBeSelected => IsSupported;

        /// <summary>
        /// Content of the tooltip when hovering on an item that cannot be selected.
        /// </summary>
        public string ToolTip
        {
            get
            {
                if (!IsSupported)
                {
                    return "File type not supported";
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// The tooltip is shown only for unsupported files, because only those have tooltip text.
        /// </summary>
        public bool ToolTipEnabled => ToolTip.IsNullOrEmpty() == false;

        /// <summary>
        /// Indicates if the file type is supported.
        /// </summary>
        public bool IsSupported => InputFile.DisplayFileName.ToString().IsSupportedDocument();
    }
}
