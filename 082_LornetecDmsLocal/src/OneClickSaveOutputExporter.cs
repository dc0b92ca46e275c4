/*
 * Exports exactly one target by copying its source file into a fixed folder without asking the
 * user. The folder is the quick-save path from the options, or the Documents folder when none is
 * set. The copy overwrites a file of the same name and can reveal the result in Windows Explorer.
 * It reports success whenever the copy returns.
 */
using System;
using System.Collections.Generic;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Culture;

namespace Lornetec.Dms.Local;

public class OneClickSaveOutputExporter : IOutputExporter
{
    public string Label => Lornetec.Culture.Export.Exporter_QuickSave_Label;

    public string RibbonLabel => Lornetec.Culture.Export.Exporter_QuickSave_RibbonLabel;

    public ExporterId Id => ExporterId.QuickSave;

    public IList<string> SupportedExtensions => new List<string>() { "pdf", "docx", "pptx", "xlsx" };

    public ExporterResult Export(ExportTarget[] files, ExporterOptions? options = null)
    {
        // Enforces the single-file contract that SupportsMultiple advertises before files[0] is
        // read.
        Assert.That(files.Length == 1, Messages.Error_SingleFileExporter);

        var file = files[0];
        // The target name keeps the export name but takes the source file's extension, and the /
        // operator joins it onto the chosen folder.
        var destination = (Lornetec.Utilities.NetStandard.Files.Directory)(options?.ExporterQuickSaveOptions?.AutomaticSavePath ?? Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)) / (file.ExportName with
        {
            Extension = file.Source.Extension
        });

        System.IO.File.Copy((string)file.Source, (string)destination, true);

        if (options?.ExporterQuickSaveOptions?.OpenFolderAfterSave == true)
        {
            WindowsExplorerHelper.ShowFileInExplorer(destination);
        }
        
        return new ExporterResult(true, Messages.Exporter_QuickSave_Success);
    }

    public bool SupportsMultiple => false;

    public bool IsIntegrationExporter => false;

    public string ActionLabel => Label;

    public int FilePathMaxCharacterLimit => 255;
}
