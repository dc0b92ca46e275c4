/*
 * Saves cleaned export targets to local disk through Avalonia pickers. One target is copied to a
 * file chosen in a save panel, several targets are copied into one chosen folder, and an empty
 * array returns a failure summary. Pickers are shown on the UI thread through
 * Dispatcher.UIThread.InvokeAsync, while the copying runs on the thread pool through Task.Run. A
 * dismissed picker, or no visible window to host one, yields UserCancelled. A chosen location
 * without a local file-system path yields a failure naming it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Lornetec.Dms.Local;
using Lornetec.Sweeper.Types.Dms;
using Lornetec.Utilities.NetStandard.Files;
using Directory = Lornetec.Utilities.NetStandard.Files.Directory;
using log4net;

namespace Lornetec.Sweeper.UI.Shell.Metadata;

internal sealed class ShellLocalExporter : ILocalExporter
{
    private static readonly ILog Log = LogManager.GetLogger( typeof( ShellLocalExporter ) );

    // The title bar names the exporter and the verb - "Save Cleaned Output", not
    // a generic "Local save".
    private const string SaveFileTitle   = "Save Cleaned Output";
    private const string SaveFolderTitle = "Save Cleaned Files";

    /// <summary>
    /// Dispatches on the count: exactly one target takes the file panel, two or more take the
    /// folder panel. onProgress reaches only the folder path.
    /// </summary>
    public async Task< LocalExportSummary > SaveAsync
    (
        ExportTarget[]  targets
      , Action< int, int >? onProgress = null
    )
    {
        if ( targets.Length == 1 )
        {
            return await SaveSingleAsync( targets[ 0 ] ).ConfigureAwait( false );
        }

        if ( targets.Length > 1 )
        {
            return await SaveToFolderAsync( targets, onProgress ).ConfigureAwait( false );
        }

        // Reached only for an empty array.
        return LocalExportSummary.Failure( "Save failed." );
    }

    private static async Task< LocalExportSummary > SaveSingleAsync( ExportTarget target )
    {
        // The picker has to run on the UI thread. ConfigureAwait(false) lets everything after it,
        // including the copy, continue off that thread.
        var destinationFile = await Dispatcher.UIThread
                                              .InvokeAsync( () => PickSaveFileAsync( target ) )
                                              .ConfigureAwait( false );

        if ( destinationFile is null )
        {
            return LocalExportSummary.UserCancelled;
        }

        // TryGetLocalPath gives null for a storage item with no file-system path, and File.Copy
        // below needs a real path.
        var destination = destinationFile.TryGetLocalPath();

        if ( destination is null )
        {
            return LocalExportSummary.Failure
                       ( $"'{destinationFile.Name}' is not a location this app can write to." );
        }

        // Overwrite is true because the panel already asked, with ShowOverwritePrompt set.
        await Task.Run( () => System.IO.File.Copy( target.Source.ToString(), destination, true ) )
                  .ConfigureAwait( false );

        // Saved is a shared summary value. The with-expression copies it and sets the single path
        // written.
        return LocalExportSummary.Saved with { SavedPaths = new[] { destination } };
    }

    // The save panel names the file the person is about to write.
    private static async Task< IStorageFile? > PickSaveFileAsync( ExportTarget target )
    {
        // Null here, when there is no desktop lifetime or no visible window, reaches the caller as
        // a cancel.
        var provider = ShellStorage.ResolveProvider( "Local save" );

        if ( provider is null )
        {
            return null;
        }

        // The converted file's extension leads the panel, so the suggested name
        // and the offered file type agree.
        var extension = target.Source.Extension;

        var options = new FilePickerSaveOptions
        {
            Title              = SaveFileTitle
          , ShowOverwritePrompt = true
          , SuggestedFileName = SuggestedFileName( target, extension )
        };

        // With no extension, the panel gets no default extension and no file-type filter.
        if ( extension != FileExtension.None )
        {
            // For example, if the extension prints as "PDF", the default extension becomes "pdf",
            // the filter label ".pdf files" and the pattern "*.pdf".
            var suggested = extension.ToString().ToLowerInvariant();

            options.DefaultExtension = suggested;

            options.FileTypeChoices =
            [
                new FilePickerFileType( $"." + suggested + " files" )
                {
                    Patterns = [ $"*.{suggested}" ]
                }
            ];
        }

        return await provider.SaveFilePickerAsync( options );
    }

    // The suggestion keeps the converted file's extension.
    private static string SuggestedFileName( ExportTarget target, FileExtension extension ) =>
        extension == FileExtension.None
            ? target.ExportName.ToString()
            : $"{target.ExportName.WithoutExt}.{extension.ToString().ToLowerInvariant()}";

    // Multi-file export writes every target into the one chosen folder.
    private static async Task< LocalExportSummary > SaveToFolderAsync
    (
        ExportTarget[]       targets
      , Action< int, int >? onProgress
    )
    {
        // Same thread hop as the single-file path: the folder picker opens on the UI thread.
        var folder = await Dispatcher.UIThread.InvokeAsync( () => PickFolderAsync() )
                                     .ConfigureAwait( false );

        if ( folder is null )
        {
            return LocalExportSummary.UserCancelled;
        }

        var destination = folder.TryGetLocalPath();

        if ( destination is null )
        {
            return LocalExportSummary.Failure
                       ( $"'{folder.Name}' is not a location this app can write to." );
        }

        // Filled by the per-file callback as each copy finishes, so after a failure it holds
        // exactly the files already written.
        var savedPaths = new List< string >();

        try
        {
            // Every file gets its own final path. A file that fails to copy
            // throws - the partial summary rides on the failure.
            await Task.Run
                  (
                      () => FileSavingHelper.CopyFiles
                            (
                                targets
                              , new Directory( destination )
                              , onProgress
                              , savedPath => savedPaths.Add( savedPath )
                            )
                  )
                  .ConfigureAwait( false );

            return LocalExportSummary.Saved with { SavedPaths = savedPaths.ToArray() };
        }
        catch ( Exception e )
        {
            Log.Error( $"Save to folder '{destination}' failed", e );

            // The failure still carries the paths copied before the exception, so the caller can
            // report partial results.
            return LocalExportSummary.Failure( e.Message ) with
            {
                SavedPaths = savedPaths.ToArray()
            };
        }
    }

    private static async Task< IStorageFolder? > PickFolderAsync()
    {
        var provider = ShellStorage.ResolveProvider( "Local save" );

        if ( provider is null )
        {
            return null;
        }

        var options = new FolderPickerOpenOptions
        {
            Title         = SaveFolderTitle
          , AllowMultiple = false
        };

        // AllowMultiple is false, so only the first folder is used; an empty result, from a
        // dismissed dialog, becomes null and is treated as a cancel.
        var folders = await provider.OpenFolderPickerAsync( options );

        return folders.Count == 0 ? null : folders[ 0 ];
    }
}
