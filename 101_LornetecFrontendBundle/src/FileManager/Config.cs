/*
 * Settings objects for the file manager. FileManagerConfig carries the global options: telemetry,
 * default provider and location, the provider list, accepted extensions, mode and save-file hints.
 * Each FileProviderConfig pairs a provider name with its root path and a FileProviderCapabilities
 * set of on/off switches. Apart from the constructor defaults, every property keeps its type
 * default until assigned.
 */
using System.Collections.Generic;
using Lornetec.AppInsights;
using Lornetec.Culture;

namespace Lornetec.FrontendBundle.FileManager
{
  public class FileManagerConfig: IFileManagerConfig
  {
    public bool EnableFetchTrackingTelemetry { get; set; }
    public bool EnableTelemetry { get; set; }
    public string TelemetryHost { get; set; }
    public string TelemetryKey { get; set; }

    public string DefaultProviderId { get; set; }

    public IItemLocator DefaultLocation { get; set; }

    public List<IProviderDetails> Providers { get; set; }

    public List<string> AcceptedExtensions { get; set; }

    public EFileManagerMode Mode { get; set; }
    public string SaveFileSuggestedName { get; set; }
    public string SaveFileLocalPath { get; set; }
    public bool? HideMinorVersionsByDefault { get; set; }
    public ELocale? Locale { get; set; }

    /// <summary>
    /// Telemetry fields are filled only when the flag is true; otherwise they stay false or null.
    /// The key is read from TelemetryClientProvider.Current once, at construction, so a later
    /// change to that client's key is not picked up here.
    /// </summary>
    public FileManagerConfig(bool enableTelementry)
    {
      if(enableTelementry)
      {
        TelemetryHost = "desktop";
        EnableTelemetry = true;
        TelemetryKey = TelemetryClientProvider.Current.InstrumentationKey;
        // Fetch tracking stays off even with telemetry on, unless a caller sets it afterwards.
        EnableFetchTrackingTelemetry = false;
      }
        
      DefaultProviderId = "sharepoint";
      // Providers starts as an empty list so callers can add to it at once, while
      // AcceptedExtensions and DefaultLocation stay null until assigned.
      Providers = new List<IProviderDetails>();
    }
  }

  public class FileProviderConfig: IFileProviderConfig
  {
    public IFileProviderCapabilities Capabilities { get; set; }
    public string ProviderName { get; set; }
    public List<string> RootLocator { get; set; }

    /// <summary>
    /// The arguments are stored as given, so the root path list is shared with the caller, not
    /// copied.
    /// </summary>
    public FileProviderConfig(string providerName, IFileProviderCapabilities capabilities, List<string> rootLocator)
    {
      Capabilities = capabilities;
      ProviderName = providerName;
      RootLocator = rootLocator;
    }
  }

  public class FileProviderCapabilities : IFileProviderCapabilities
  {
    public bool EnableBookmarkedItems { get; set; }
    public bool EnableCheckLocking { get; set; }
    public bool EnableCopy { get; set; }
    public bool EnableCreateFolder { get; set; }
    public bool EnableDelete { get; set; }
    public bool EnableSelect { get; set; }
    public bool EnableLinkedItems { get; set; }
    public bool EnableMove { get; set; }
    public bool EnableRecentItems { get; set; }
    public bool EnableRename { get; set; }
    public bool EnableSearch { get; set; }
    public bool EnableSave { get; set; }
    public bool EnableVersioning { get; set; }
  }
}
