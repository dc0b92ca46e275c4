/*
 * Wraps the iManage native picker dialog so that callers get an ImanageResponse instead of a raw
 * list or a thrown exception. Each call builds a fresh ImanageNativePickerDialog from the stored
 * client, token, endpoint, app id and optional start folder, shows it, and converts what it
 * returns. SelectFile and SelectFiles both go through ShowPickerInternal and differ only in the
 * multiselect flag, while SelectOne builds its own dialog.
 */
using Lornetec.Dms.Imanage;
using Lornetec.Dms.Imanage.Adapters;
using Lornetec.Dms.Imanage.Rest;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;

#nullable enable
namespace Lornetec.Dms.Imanage.Tools
{
  internal sealed class FileSelector
  {
    private static readonly ILog Logger = LogManager.GetLogger(typeof (FileSelector));
    private readonly ImanageRestClient _restClient;
    private readonly string _accessToken;
    private readonly string _endpointUrl;
    private readonly string _appId;
    /// <summary>
    /// Optional folder the picker opens in. It is null when the caller gives none, and it is passed
    /// unchanged to every dialog this instance creates.
    /// </summary>
    private readonly string? _startFolder;

    public FileSelector(
      ImanageRestClient restClient,
      string accessToken,
      string endpointUrl,
      string appId,
      string? startFolder = null)
    {
      this._restClient = restClient;
      this._accessToken = accessToken;
      this._endpointUrl = endpointUrl;
      this._appId = appId;
      this._startFolder = startFolder;
    }

    /// <summary>Picks a single file. startFolder overrides the initial folder URL.</summary>
    public ImanageResponse<ImanageFileDescriptor> SelectOne()
    {
      try
      {
        // Passing false requests single selection, and only index 0 of the returned list is used.
        ImanageNativePickerDialog pickerDialog = new ImanageNativePickerDialog(this._restClient, this._accessToken, this._endpointUrl, this._appId, false, this._startFolder);
        List<ImanageFileDescriptor> source = pickerDialog.Show();
        return source != null && source.Count > 0 ? ImanageResponse.Success<ImanageFileDescriptor>(source[0]) : null;
      }
      catch (Exception ex)
      {
        FileSelector.Logger.Error("iManage picker: failed to show native dialog.", ex);
        return ImanageResponse.Failure<ImanageFileDescriptor>("Failed to show file picker: " + ex.Message);
      }
    }

    public ImanageResponse<ImanageFileDescriptor> SelectFile()
    {
      ImanageResponse<IEnumerable<ImanageFileDescriptor>> imanageResponse = this.ShowPickerInternal(false);
      if (imanageResponse is ImanageSuccess<IEnumerable<ImanageFileDescriptor>> imanageSuccess)
      {
        // Even a single-select success holds a sequence, so its first element is taken. An empty
        // success falls through to a "No file selected." failure.
        ImanageFileDescriptor descriptor = imanageSuccess.Result.FirstOrDefault<ImanageFileDescriptor>();
        if (descriptor == null)
          return ImanageResponse.Failure<ImanageFileDescriptor>("No file selected.");
        return ImanageResponse.Success<ImanageFileDescriptor>(descriptor);
      }
      // A failure from ShowPickerInternal, such as a cancellation, keeps its own message. Any
      // other response type is reported as "No file selected."
      return ImanageResponse.Failure<ImanageFileDescriptor>(imanageResponse is ImanageFailure imanageFailure ? imanageFailure.ErrorMessage : "No file selected.");
    }

    public ImanageResponse<IEnumerable<ImanageFileDescriptor>> SelectFiles()
    {
      return this.ShowPickerInternal(true);
    }

    private ImanageResponse<IEnumerable<ImanageFileDescriptor>> ShowPickerInternal(
      bool multiselect)
    {
      try
      {
        ImanageNativePickerDialog pickerDialog = new ImanageNativePickerDialog(this._restClient, this._accessToken, this._endpointUrl, this._appId, multiselect, this._startFolder);
        List<ImanageFileDescriptor> source = pickerDialog.Show();
        // A null or empty list is treated as the user cancelling, not as an error.
        if (source != null && source.Count > 0)
        {
          FileSelector.Logger.Info(string.Format("iManage picker: {0} file(s) selected.", source.Count));
          return ImanageResponse.Success<IEnumerable<ImanageFileDescriptor>>(source);
        }
        return ImanageResponse.Failure<IEnumerable<ImanageFileDescriptor>>("File selection was cancelled.");
      }
      catch (Exception ex)
      {
        // Any exception thrown while creating or showing the dialog is logged with its details and
        // returned as a failure carrying the exception message, so it never propagates to the
        // caller.
        FileSelector.Logger.Error("iManage picker: failed to show native dialog.", ex);
        return ImanageResponse.Failure<IEnumerable<ImanageFileDescriptor>>("Failed to show file picker: " + ex.Message);
      }
    }
  }
}
