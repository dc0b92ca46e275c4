/*
 * Describes an export destination: its identity, labels, accepted extensions, whether it takes
 * several files at once, and a limit on file path length.
 */
using System.Collections.Generic;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Dms;

public interface IOutputExporter
{
    ExporterId Id { get; }

    string Label { get; }

    string RibbonLabel { get; }
    
    IList<string> SupportedExtensions { get; }

    ExporterResult Export(ExportTarget[] files, ExporterOptions options = null);

    bool SupportsMultiple { get; }
    
    bool IsIntegrationExporter { get; }
    
    string ActionLabel { get; }
    
    int FilePathMaxCharacterLimit { get; }
}
