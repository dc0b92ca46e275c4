using Lornetec.Culture;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Files;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Lornetec.Dms.Imanage.Models;
using Lornetec.Dms.Imanage.Tools;

namespace Lornetec.Dms.Imanage.Adapters;

/// <summary>
/// Integration exporter that uploads an exported file to imanage and (optionally) opens it.
/// </summary>
public class ImanageOutputExporter : IOutputExporter
{
    private readonly IImanageService _imanageService;
    private readonly IImanageUserSettings _imanageUserSettings;

    private string _defaultExportFolder;

    /// <summary>Constructor.</summary>
    public ImanageOutputExporter(IImanageService imanageService, IImanageUserSettings imanageUserSettings)
    {
        _imanageService = imanageService;
        _imanageUserSettings = imanageUserSettings;
    }

    /// <summary>Gets the label that appears next to the print/export icon.</summary>
    public string Label => Lornetec.Culture.Export.Exporter_Imanage_File_Label;

    /// <summary>Gets the ribbon label.</summary>
    public string RibbonLabel => Lornetec.Culture.Export.Exporter_Imanage_File_RibbonLabel;

    /// <summary>Gets the exporter Id.</summary>
    public ExporterId Id => ExporterId.ImanageFile;

    /// <summary>Gets a list of the supported exporter formats</summary>
    public IList<string> SupportedExtensions => new List<string> {"pdf", "docx", "xlsx", "pptx"};

    /// <summary>Exports the files to iManage and prompts the user if necessary.</summary>
    public ExporterResult Export(Utilities.NetStandard.Files.ExportTarget[] files, ExporterOptions options = null)
    {
        // Only one file is accepted because SupportsMultiple is false.
        Assert.That(files.Length == 1, Messages.Error_SingleFileExporter);
        var file = files.First();

        // Initial export directory
        string exportFolder = null;
        // Without input files the folder stays null and the upload runs with no initial folder;
        // the remembered folder is left as it was.
        if (options?.InputFiles != null)
            exportFolder = GetInitialExportFolder(options.ExportInitialDirectoryPolicy, options.InputFiles.Value);

        var response = _imanageService.UploadFile(file.Source, file.ExportName, exportFolder);
        switch (response)
        {
            case ImanageFailure imanageFailure:
                throw new OutputExportException(imanageFailure.ErrorMessage);
            // A cancel by the user returns a null success flag, which is neither success nor an
            // error.
            case ImanageCancel:
                return new ExporterResult(null, Messages.Exporter_Imanage_Cancelled);

            case ImanageSuccess<ImanageSimplifiedDocument> {Result: var imanageDocument}:
                // The folder the document was uploaded to ("library!containerId") is remembered
                // for the previous-location policy; ids read "library!number.version".
                if (ImanageSelectionParser.ParseResourceId(imanageDocument.Id ?? string.Empty) is (_, long documentNumber, _)
                    && _imanageService.GetContainerId(imanageDocument.Library, documentNumber)
                    is ImanageSuccess<int> {Result: var uploadContainerId})
                {
                    _defaultExportFolder = $"{imanageDocument.Library}!{uploadContainerId}";
                }

                // The link is opened through the shell, so the default handler for it chooses
                // which program runs.
                if (_imanageUserSettings.OpenDocumentAfterExport)
                {
                    var startInfo = new ProcessStartInfo
                    {
                        FileName = imanageDocument.HttpLink,
                        UseShellExecute = true,
                    };

                    Process.Start(startInfo);
                }
                break;
        }

        // A result that is not a failure, cancel or typed success also reaches this and is
        // reported as success.
        return new ExporterResult(true, Messages.Exporter_Imanage_Success);
    }

    /// <summary>
    /// Gets the folder id for the default export location based on the policy.
    /// </summary>
    private string GetInitialExportFolder(ExportInitialDirectoryPolicy exportInitialDirectoryPolicy,
        (Dms.InputFile.IInputFile Original, Dms.InputFile.IInputFile Modified) inputFiles)
    {
        switch (exportInitialDirectoryPolicy)
        {
            case ExportInitialDirectoryPolicy.Older:
                if (inputFiles.Original is ImanageFileDescriptor original
                    && _imanageService.GetContainerId(original.Library, original.DocumentNumber)
                    is ImanageSuccess<int> {Result: var containerIdForOriginal})
                {
                    // The folder id has the form "library!containerId", for example "LIB!42".
                    return $"{original.Library}!{containerIdForOriginal}";
                }
                // If the input file is not an imanage document or its container cannot be found,
                // this falls back to null, which is no initial folder.
                break;

            case ExportInitialDirectoryPolicy.Newer:
                if (inputFiles.Modified is ImanageFileDescriptor modified
                    && _imanageService.GetContainerId(modified.Library, modified.DocumentNumber)
                    is ImanageSuccess<int> {Result: var containerIdForModified})
                {
                    return $"{modified.Library}!{containerIdForModified}";
                }
                break;

            case ExportInitialDirectoryPolicy.PreviousLocation:
                // Yields the folder of the last successful upload, or null before the first one.
                return _defaultExportFolder;

            case ExportInitialDirectoryPolicy.None:
            default:
                return null;
        }

        return null;
    }

    /// <summary>Gets whether or not the adapter supports bulk exporting.</summary>
    public bool SupportsMultiple => false;

    /// <summary>Gets whether or not this is an integration exporter.</summary>
    public bool IsIntegrationExporter => true;

    /// <summary>Gets the label for the control button of integration exporters.</summary>
    public string ActionLabel => Shared.Upload;

    /// <summary>Gets an integer detailing the character limit of the file path that integrations will use.</summary>
    public int FilePathMaxCharacterLimit => ImanageConstants.FilenameCharacterLimit;
}
