/*
 * Reports background-work failures: logs the exception, shows a not-responding error dialog naming
 * the label under the parent type, then publishes the exception for handling.
 */
using System;
using System.Globalization;
using Lornetec.ExceptionHandling;
using Lornetec.Culture;
using Lornetec.Utilities.NetFramework.Windows;

namespace Lornetec.CompareTool.CompareSelector;

public static class WorkerExceptionsHandling
{
    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(WorkerExceptionsHandling));

    public static void Handle(Exception ex, IDialogService dialogService, Type parentType, string label,
        LogLevel logLevel = LogLevel.Error)
    {
        // This log always writes at Error; logLevel only reaches the published request below.
        Log.Error(ex);
        var message = string.Format(CultureInfo.CurrentCulture, Lornetec.Culture.Messages.Error_ProcessNotResponding_Format,
            label,
            "{{CONTACT_PLACEHORDER}}");
        dialogService.Error(message, parentType);
        ExceptionsPubSub.Instance.RequestHandling(ex, logLevel);
    }
}
