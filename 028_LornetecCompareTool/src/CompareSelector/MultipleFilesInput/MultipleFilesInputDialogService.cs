/*
 * Shows a modal dialog for picking files from a list and returns the checked files, or null when
 * the dialog ends without a successful submit. The lock lets only one call per service instance
 * build and show a dialog at a time. The dispatcher wrapper runs all window and view model work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using CommunityToolkit.Mvvm.Messaging;

using Lornetec.CompareTool.CustomControls;
using Lornetec.Dms.InputFile;
using Lornetec.Utilities.NetFramework.Extensions;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Utilities.NetStandard.Extensions;


namespace Lornetec.CompareTool.CompareSelector.MultipleFilesInput
{
    public class MultipleFilesInputDialogService
    {
        public EventHandler<IList<string>>? FilesSelected;

        private readonly object _uiLock = new object();
        private readonly IDispatcherWrapper _dispatcherWrapper;
        private readonly IWindowConfigurationProvider _windowConfigurationProvider;

        public MultipleFilesInputDialogService(IDispatcherWrapper dispatcherWrapper, IWindowConfigurationProvider windowConfigurationProvider)
        {
            _dispatcherWrapper = dispatcherWrapper;
            _windowConfigurationProvider = windowConfigurationProvider;
        }

        /// <summary>
        /// When selectedItem is null, only files whose ResourcePath is also null start checked.
        /// </summary>
        public IList<IInputFile>? ShowDialog(IList<IInputFile> files, IInputFile selectedItem = null)
        {
            lock (_uiLock)
            {
                var viewModel = new SelectFromMultipleFilesViewModel(_windowConfigurationProvider);

                IList<IInputFile>? selectedFiles = null;

                // selectedFiles is read after Run returns, so it is only set if Run has finished
                // the delegate by then.
                _dispatcherWrapper.Run(() =>
                {
                    viewModel.Sources.Clear();
                    files.ForEach(s => viewModel.Sources.Add(new MultiSelectItem(s)
                    {
                        IsChecked = s.ResourcePath == selectedItem?.ResourcePath,
                    }));

                    SelectFromMultipleFiles view = new() { DataContext = viewModel };
                    WindowDialogHelper.SetWindowStartupLocation(typeof(CompareSelector), view);
                    // Blocks until the window closes; Success is true only if the view model's
                    // Submit ran.
                    view.ShowDialog();

                    if (viewModel.Success)
                    {
                        // Checked items come back in reverse list order: with A, B, C listed and A
                        // and C checked, the result is [C, A].
                        selectedFiles = viewModel.Sources
                            .Where(i => i.IsChecked)
                            .Select(item => item.InputFile)
                            .Reverse()
                            .ToList();
                    }
                });

                return selectedFiles;
            }
        }
    }
}
