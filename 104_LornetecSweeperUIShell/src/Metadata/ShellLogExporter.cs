using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Lornetec.Dms.Local;
using Lornetec.Licensing.Validation;
using Lornetec.Metadata.WebHost;
using Lornetec.Platform.Email;
using Lornetec.Settings;
using Lornetec.Sweeper.UI.Shell.Settings;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Files;
using log4net;

namespace Lornetec.Sweeper.UI.Shell.Metadata;

/// <summary>
/// Packages the app's log files (plus an optional frontend-supplied diagnostic
/// file) into a zip and either saves it to a user-chosen location, opens the
/// local log directory in the platform file manager, or hands it to the email
/// export pipeline as an attachment.
/// </summary>
/// <remarks>
/// File dialog through <see cref="ShellStorage"/>, mail through the platform
/// <see cref="IEmailExporter"/>.
/// </remarks>
internal static class ShellLogExporter
{
    /// <summary>
    /// Handles save, email and open actions for the log bundle.
    /// </summary>
    private static readonly ILog Log = LogManager.GetLogger( typeof( ShellLogExporter ) );

    /// <summary>Live logs the shell writes itself; rotated history is not bundled.</summary>
    internal static readonly string LogDirectory = ProductDirectories.ZaldeRexLogs;

    /// <summary>
    /// Only these fixed names are bundled; any that are missing are skipped.
    /// </summary>
    private static readonly string[] LogFileNames = [ "app.log", "telemetry.log", "viewer.log" ];

    private static readonly string[] ZipPatterns = [ "*.zip" ];

    /// <summary>Support contact the logs bundle is emailed to.</summary>
    private const string SupportAddress = "support@vendor.example";

    private static readonly char[] PathSeparators = [ '/', '\\' ];

    /// <summary>
    /// Each read makes a new name: the local date plus a random suffix, so two exports on the same
    /// day don't collide.
    /// </summary>
    private static string LogsFileName => $"lornetec-clean-logs-" +
     $"{DateTime.Now.ToString( "yyyyMMdd" , System.Globalization.CultureInfo.InvariantCulture )}-" +
     $"{GuidExtensions.Identifier( 6 )}.zip";

    /// <summary>
    /// Entry point for the frontend's <c>IExportLogsHost.exportLogs</c> call.
    /// Never throws: failures are logged.
    /// </summary>
    public static async Task ExportAsync
    (
        ILogExportRequest      request
      , LicenseSnapshot        licence
      , IEmailExporter         emailExporter
    )
    {
        // Every failure is caught and logged here, so a caller awaiting this never sees an
        // exception.
        try
        {
            switch ( request.Action )
            {
                case ELogExportAction.Save:
                    await SaveLogsAsync( request, licence ).ConfigureAwait( false );
                    break;

                case ELogExportAction.Email:
                    await EmailLogsAsync( request, licence, emailExporter ).ConfigureAwait( false );
                    break;

                case ELogExportAction.Open:
                    OpenLogFolder();
                    break;

                default:
                    Log.Warn( $"Unknown log export action: {request.Action}" );
                    break;
            }
        }
        catch ( Exception e )
        {
            Log.Error( "Log export failed", e );
        }
    }

    private static async Task SaveLogsAsync( ILogExportRequest request, LicenseSnapshot licence )
    {
        var suggestedName = LogsFileName;

        var destinationFile = await Dispatcher.UIThread
                                              .InvokeAsync( () => PickSaveFileAsync( suggestedName ) )
                                              .ConfigureAwait( false );

        if ( destinationFile is null )
        {
            // Cancelled.
            return;
        }

        var destination = destinationFile.TryGetLocalPath();

        if ( destination is null )
        {
            Log.Warn( $"'{destinationFile.Name}' is not a location the log bundle can be written to." );
            return;
        }

        // The bundle is built only after a destination is chosen, so a cancel costs nothing.
        using var zip = CreateLogsZip( request, SerializeSettings( licence ), LogDirectory );

        // Writing the archive leaves the stream at its end; rewind or nothing is copied.
        zip.Position = 0;

        // Create truncates an existing file, which the overwrite prompt has already cleared.
        using var target = File.Create( destination );
        
        await zip.CopyToAsync( target ).ConfigureAwait( false );
    }

    private static async Task< IStorageFile? > PickSaveFileAsync( string suggestedName )
    {
        var provider = ShellStorage.ResolveProvider( "Log export" );

        if ( provider is null )
        {
            return null;
        }

        var options = new FilePickerSaveOptions
        {
            Title               = "Save Support Logs"
          , ShowOverwritePrompt = true
          , SuggestedFileName   = suggestedName
          , DefaultExtension    = "zip"
          , FileTypeChoices     =
            [
                new FilePickerFileType( "Zip files" ) { Patterns = ZipPatterns }
            ]
        };

        return await provider.SaveFilePickerAsync( options );
    }

    private static void OpenLogFolder()
    {
        if ( !System.IO.Directory.Exists( LogDirectory ) )
        {
            Log.Warn( $"Log directory does not exist: {LogDirectory}" );
            return;
        }

        // UseShellExecute hands the folder to the platform file manager instead of trying to run
        // it.
        Process.Start( new ProcessStartInfo( LogDirectory ) { UseShellExecute = true } );
    }

    /// <summary>
    /// Routes the logs bundle through the normal email export pipeline as a
    /// zip attachment, so the person's mail client opens addressed to support
    /// with the bundle attached - no manual locate-and-attach step.
    /// </summary>
    private static async Task EmailLogsAsync
    (
        ILogExportRequest request
      , LicenseSnapshot   licence
      , IEmailExporter    emailExporter
    )
    {
        // The bundle is built in memory, then poured into a temp file the mail
        // can attach.
        var logsFileName = FileName.Parse( LogsFileName );
        // The name is read once, so the attachment, the temp file and any kept copy all use the
        // same name.
        TempFile zipFile;

        using ( var zip = CreateLogsZip( request, SerializeSettings( licence ), LogDirectory ) )
        {
            // FromStream is handed the zip as CreateLogsZip returns it, with no rewind here,
            // unlike in SaveLogsAsync.
            zipFile = TempFileFactory.Default.FromStream( logsFileName, zip );
        }

        try
        {
            var draft = new EmailDraft
            (
                new[]
                {
                    new ExportTarget( zipFile.FilePath, logsFileName )
                }
              , "Lornetec Clean - Support Logs"
              , ""
              , new[] { SupportAddress }
              , new Dictionary< string, string >()
            );

            var summary = await emailExporter.ComposeAsync( draft ).ConfigureAwait( false );

            if ( !summary.Success )
            {
                // Keep a copy of the bundle in the log folder, which then opens
                // for manual attachment.
                Log.Warn( $"Support log email not composed: {summary.Error}" );

                KeepZipInLogFolder( zipFile, logsFileName );
                OpenLogFolder();
            }
        }
        finally
        {
            // The temp file is always removed; a copy survives only in the log folder after a
            // failed compose.
            zipFile.Delete( true );
        }
    }

    private static void KeepZipInLogFolder( TempFile zipFile, FileName logsFileName )
    {
        try
        {
            System.IO.Directory.CreateDirectory( LogDirectory );

            // Overwrite is true so a retry with the same name doesn't throw.
            File.Copy( (string) zipFile.FilePath, Path.Combine( LogDirectory, logsFileName.ToString() ), true );
        }
        catch ( Exception e )
        {
            Log.Error( "Failed to keep support log zip in log folder", e );
        }
    }

    /// <summary>
    /// Serializes the current settings view model. Best-effort: a failure logs
    /// and returns <c>null</c> so the logs zip is still produced.
    /// </summary>
    private static byte[]? SerializeSettings( LicenseSnapshot licence )
    {
        try
        {
            return CleanShellSettingsExporter.SerializeToBytes( licence );
        }
        catch ( Exception e )
        {
            Log.Error( "Failed to include settings.json in log bundle", e );
            return null;
        }
    }

    /// <summary>
    /// Builds the support zip from an explicit log directory rather than the
    /// fixed <see cref="LogDirectory" />. Entry names are the bare file names
    /// with no directory component, so a hostile path cannot write outside the
    /// archive.
    /// </summary>
    internal static MemoryStream CreateLogsZip
    (
        ILogExportRequest request
      , byte[]?           settingsJson
      , string            logDirectory
    )
    {
        var stream = new MemoryStream();

        // leaveOpen is true so disposing the archive writes the central directory but keeps the
        // stream for the caller.
        using ( var archive = new ZipArchive( stream, ZipArchiveMode.Create, true ) )
        {
            foreach ( var logFileName in LogFileNames )
            {
                var logFile = Path.Combine( logDirectory, logFileName );

                if ( File.Exists( logFile ) )
                {
                    AddFileEntry( archive, logFile, logFileName );
                }
            }

            if ( settingsJson is not null )
            {
                // Added only when serialisation worked; a null leaves settings.json out.
                using var entryStream = archive
                                       .CreateEntry( "settings.json" )
                                       .Open();

                entryStream.Write( settingsJson, 0, settingsJson.Length );
            }

            // Null Files is treated as empty; entries with empty content are skipped.
            foreach ( var file in request.Files ?? [] )
            {
                if ( string.IsNullOrEmpty( file.Content ) )
                {
                    continue;
                }

                // Bad base64 or a failed write skips just that file, and the rest of the bundle is
                // still built.
                try
                {
                    var fileBytes = Convert.FromBase64String( file.Content );

                    using var entryStream = archive.CreateEntry( BareFileName( file.Path ) )
                                                   .Open();
                    
                    entryStream.Write( fileBytes, 0, fileBytes.Length );
                }
                catch ( Exception e )
                {
                    Log.Warn( $"Failed to add frontend-supplied file '{file.Path}' to the " +
                              "log bundle", e );
                }
            }
        }

        // The stream is left at its end; callers must rewind before reading.
        return stream;
    }

    private static void AddFileEntry( ZipArchive archive, string path, string entryName )
    {
        try
        {
            // FileShare.ReadWrite: the logs may still be open for append.
            using var fileStream = new FileStream
                                   (
                                       path
                                     , FileMode.Open
                                     , FileAccess.Read
                                     , FileShare.ReadWrite
                                   );

            // A failure here is logged and the file is left out, so one locked log doesn't stop
            // the bundle.
            using var stream = archive.CreateEntry( entryName ).Open();
            
            fileStream.CopyTo( stream );
        }
        catch ( Exception e )
        {
            Log.Warn( $"Failed to add {entryName} to the log bundle", e );
        }
    }

    private static string BareFileName( string path )
    {
        // Cuts at the last slash of either kind: "a\\b/c.txt" becomes "c.txt", and a path ending
        // in a separator gives an empty name.
        var segment = path[ ( path.LastIndexOfAny( PathSeparators ) + 1 ).. ];

        // A drive-relative name ("C:path") is still one segment: strip a
        // leading drive letter.
        return segment.Length > 1 && segment[ 1 ] == ':' && char.IsLetter( segment[ 0 ] )
            ? segment[ 2.. ]
            : segment;
    }
}
