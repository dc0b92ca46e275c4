/*
 * Gives consumers lazy access to the taskbar notify icon, which is looked up under the
 * "NotifyIcon" key in the current WPF application's resources on first use.
 */
using Hardcodet.Wpf.TaskbarNotification;
using System;
using System.Windows;
using log4net;
using Lornetec.CompareTool.Configuration;

namespace Lornetec.CompareTool
{
    /// <summary>
    /// Usage: Consuming class constructors must take dependency on [TaskBarIconProvider]. e.g. 
    /// public mainWindowViewModel(TaskBarIconProvider iconProvider, ...) {
    ///   iconProvider.TaskbarIcon.ShowBalloonTip(...)
    /// }
    /// </summary>
    public class TaskBarIconProvider
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(TaskBarIconProvider));
        public TaskbarIcon TaskbarIcon
        {
            get
            {
                // A failed lookup logs an error and yields null. That null is not cached, so each
                // later access repeats the lookup.
                if (_taskbarIcon== null)
                {
                    _taskbarIcon = GetNotifyIcon();
                } 
                return _taskbarIcon;
            }
        }

        private TaskbarIcon _taskbarIcon;

        private static TaskbarIcon GetNotifyIcon()
        {
            try
            {
                return (TaskbarIcon)Application.Current.FindResource("NotifyIcon");
            }
            catch (Exception e)
            {
                Log.Error("NotifyIcon not found.", e);
            }
            return null;
        }
    }
}
