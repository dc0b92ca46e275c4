/*
 * Writes either a set of file paths, as a file drop list, or plain text to the clipboard, running
 * each write through the dispatcher wrapper.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using Lornetec.Utilities.NetFramework.Windows;

namespace Lornetec.CompareTool.Exporters
{
    public class ClipboardService
    {
        private readonly IDispatcherWrapper _dispatcherWrapper;

        public ClipboardService(IDispatcherWrapper dispatcherWrapper)
        {
            _dispatcherWrapper = dispatcherWrapper;
        }

        public virtual void CopyToClipboard(IEnumerable<string> filePaths)
        {
            _dispatcherWrapper.Run(() =>
            {
                var list = new StringCollection();
                // filePaths is enumerated only inside the dispatched action, so a lazy sequence is
                // evaluated when that action runs.
                list.AddRange(filePaths.ToArray());
                Clipboard.SetFileDropList(list);
            });
        }

        public virtual void CopyToClipboard(string text)
        {
            _dispatcherWrapper.Run(() => Clipboard.SetText(text));
        }
    }
}
