/*
 * Turns NetDocuments extensibility events into readable text blocks. The constructor attaches
 * seven private handlers to the COM object it is given. When an event fires, its handler builds a
 * multi-line string. The string starts with a header naming the event, then gives the result as an
 * ExtensibilityResult, then fields specific to that event. The handler passes the string to
 * RaiseEventAreaDataChanged from the base class. PushEvent sends caller-supplied text through the
 * same call, so listeners get handler output and pushed text in one stream.
 */
using System;
using System.Globalization;
using System.Text;
using NetDocuments.Client.COM;
using NetDocuments.Client.COM.Interfaces;


namespace Lornetec.Dms.NetDocuments.NdItems;


public class ExtensibilityServiceEventsSubscriber : EventsSubscriberBase
{
    #region ctors


    /// <summary>
    /// Event subscriptions for <see cref="IExtensibilityService"/> from NetDocuments
    /// </summary>
    /// <param name="comObject"><see cref="IExtensibilityService"/></param>
    public ExtensibilityServiceEventsSubscriber(dynamic comObject)
    {
        this.comObject = comObject;
        // Because comObject is dynamic, each += is bound at runtime. If an event name or delegate
        // signature does not match the COM object, the constructor fails with a runtime binder
        // exception, not a compile error. Each handler is wrapped in an explicit Action<dynamic,
        // T> so the runtime binder has a concrete delegate type to attach.
        comObject.SaveResultEvent += new Action<dynamic, ISaveEventArg>(this.SaveResultEvent);
        comObject.CheckInResultEvent += new Action<dynamic, ICheckInEventArg>(this.CheckInResultEvent);
        comObject.CheckOutResultEvent += new Action<dynamic, IProcessDocumentEventArg>(this.CheckOutResultEvent);
        comObject.DownloadResultEvent += new Action<dynamic, IDownloadEventArg>(this.DownloadResultEvent);
        comObject.DocumentImportedEvent += new Action<dynamic, IDocumentImportedEventArg>(this.DocumentImportedEvent);
        comObject.DocumentsImportFinishedEvent += new Action<dynamic, IDocumentsImportFinishedEventArg>(this.DocumentsImportFinishedEvent);
        comObject.EditProfileResultEvent += new Action<dynamic, IEditProfileEventArg>(this.EditProfileResultEvent);
    }


    #endregion ctors


    /// <summary>Push some string via event</summary>
    /// <param name="data">Some event details</param>
    public void PushEvent(string data)
    {
        // AppendLine adds Environment.NewLine after the data, so pushed text ends with a line
        // break just like handler output.
        var sb = new StringBuilder();
        sb.AppendLine(data);
        this.RaiseEventAreaDataChanged(sb.ToString());
    }


    private void SaveResultEvent(dynamic sender, ISaveEventArg arg)
    {
        var sb = new StringBuilder();
        sb.AppendLine("NdSaveResultEvent");
        // Casting the raw result to ExtensibilityResult makes the interpolation print the enum
        // member name. A value with no named member prints as its number. The same cast is used in
        // every handler below.
        sb.AppendLine(CultureInfo.InvariantCulture, $"Result - {(ExtensibilityResult)arg.Result}");
        sb.AppendLine(CultureInfo.InvariantCulture, $"OriginalFileName - {arg.OriginalFileName}");
        sb.AppendLine(CultureInfo.InvariantCulture, $"SavedFileName - {arg.SavedFileName}");
        // The document details from InfoToString come after the named fields, so they form the
        // last part of the block.
        sb.AppendLine(arg.DocumentInfo.InfoToString());
        this.RaiseEventAreaDataChanged(sb.ToString());
    }

    private void CheckInResultEvent(dynamic sender, ICheckInEventArg arg)
    {
        var sb = new StringBuilder();
        sb.AppendLine("NdCheckInResultEvent");
        sb.AppendLine(CultureInfo.InvariantCulture, $"Result - {(ExtensibilityResult)arg.Result}");
        this.RaiseEventAreaDataChanged(sb.ToString());
    }

    private void CheckOutResultEvent(dynamic sender, IProcessDocumentEventArg arg)
    {
        var sb = new StringBuilder();
        sb.AppendLine("NdCheckOutResultEvent");
        sb.AppendLine(CultureInfo.InvariantCulture, $"Result - {(ExtensibilityResult)arg.Result}");
        sb.AppendLine(CultureInfo.InvariantCulture, $"FilePath - {arg.FilePath}");
        sb.AppendLine(arg.DocumentInfo.InfoToString());
        this.RaiseEventAreaDataChanged(sb.ToString());
    }

    private void DownloadResultEvent(dynamic sender, IDownloadEventArg arg)
    {
        var sb = new StringBuilder();
        // nameof yields the bare method name, for example "DownloadResultEvent". The three
        // handlers above use literal headers with an "Nd" prefix instead. Anything that matches on
        // headers must accept both forms.
        sb.AppendLine(nameof(this.DownloadResultEvent));
        sb.AppendLine(CultureInfo.InvariantCulture, $"Result - {(ExtensibilityResult)arg.Result}");
        sb.AppendLine(CultureInfo.InvariantCulture, $"FilePath - {arg.FilePath}");
        sb.AppendLine(arg.DocumentInfo.InfoToString());
        this.RaiseEventAreaDataChanged(sb.ToString());
    }

    private void DocumentImportedEvent(dynamic sender, IDocumentImportedEventArg arg)
    {
        var sb = new StringBuilder();
        sb.AppendLine(nameof(this.DocumentImportedEvent));
        sb.AppendLine(CultureInfo.InvariantCulture, $"Result - {(ExtensibilityResult)arg.Result}");
        sb.AppendLine(CultureInfo.InvariantCulture, $"LocalFileName - {arg.LocalFileName}");
        // The cast to object makes ToString bind statically to object.ToString. The text produced
        // still depends on the runtime type of the import request.
        sb.AppendLine(CultureInfo.InvariantCulture, $"ImportRequest - {((object)arg.ImportRequest).ToString()}");
        this.RaiseEventAreaDataChanged(sb.ToString());
    }

    private void DocumentsImportFinishedEvent(dynamic sender, IDocumentsImportFinishedEventArg arg)
    {
        var sb = new StringBuilder();
        sb.AppendLine(nameof(this.DocumentsImportFinishedEvent));
        sb.AppendLine(CultureInfo.InvariantCulture, $"Result - {(ExtensibilityResult)arg.Result}");
        sb.AppendLine(CultureInfo.InvariantCulture, $"ImportRequests - {arg.ImportResult}");
        this.RaiseEventAreaDataChanged(sb.ToString());
    }

    private void EditProfileResultEvent(dynamic sender, IEditProfileEventArg arg)
    {
        var sb = new StringBuilder();
        sb.AppendLine(nameof(this.EditProfileResultEvent));
        sb.AppendLine(CultureInfo.InvariantCulture, $"Result - {(ExtensibilityResult)arg.Result}");
        sb.AppendLine(CultureInfo.InvariantCulture, $"DocumentId - {arg.DocumentId}");
        // ProfileAttributes is interpolated through its own ToString, so the text shown depends on
        // what that type returns.
        sb.AppendLine(CultureInfo.InvariantCulture, $"Attributes - {arg.ProfileAttributes}");
        this.RaiseEventAreaDataChanged(sb.ToString());
    }
}
