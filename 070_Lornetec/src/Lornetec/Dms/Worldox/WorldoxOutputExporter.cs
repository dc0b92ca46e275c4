/*
 * Exports one file into Worldox by saving it through the local file saver, with Worldox labels and
 * a 256-character path limit. Export requires exactly one target and picks a starting folder from
 * the export options. It passes the target's name, its source's extension and its source to the
 * saver, then wraps the saver's result with a success message.
 */
using Lornetec.Dms.Local;
using Lornetec.Dms.InputFile;
using Lornetec.Utilities.NetStandard.Files;
using static Lornetec.Utilities.NetStandard.Diagnostics.Assert;
using static Lornetec.Utilities.NetStandard.Extensions.PathExtensions;
using Lornetec.Culture;

namespace Lornetec.Dms.Worldox;

public class WorldoxOutputExporter(ILocalFileSaver localFileSaver) : IOutputExporter
{
	private readonly ILocalFileSaver localFileSaver = localFileSaver;

	public string Label => Lornetec.Culture.Export.Exporter_Worldox_Label;

	public string RibbonLabel => Lornetec.Culture.Export.Exporter_Worldox_RibbonLabel;

	public ExporterId Id => ExporterId.Worldox;

	public IList<string> SupportedExtensions =>
	[
		"pdf", "docx", "xlsx", "pptx"
	];

	public ExporterResult Export(ExportTarget[] files, ExporterOptions? options = null)
	{
		That(files.Length == 1, Messages.Error_SingleFileExporter);
		var file = files[0];

		// Stays null, and is passed to the saver as null, unless options are given and carry input
		// files.
		string? initialDirectory = null;
		if (options != null)
		{
			if (options.InputFiles.HasValue)
			{
                initialDirectory = GetExportInitialDirectory(options.ExportInitialDirectoryPolicy, options.InputFiles.Value);
			}
		}

		// Without options, the save runs as a foreground (non-background) job.
		var isBackgroundJob = options?.IsBackgroundJob ?? false;
		var saveResult = localFileSaver.SaveFile(Label,
		                                         file.ExportName.WithoutExt,
		                                         file.Source.ToString().GetExtension(),
		                                         file.Source,
		                                         initialDirectory,
		                                         isBackgroundJob);
		return new ExporterResult(saveResult, Messages.Exporter_Save_Successful);
    }

	/// <summary>
	/// Older takes the first input's folder and Newer the second's, but only when that input is a
	/// LocalInputFile; for example, Newer with Item2 at C:\cases\b.docx gives C:\cases. Any other
	/// policy or input type falls back to My Documents.
	/// </summary>
	private static string GetExportInitialDirectory(ExportInitialDirectoryPolicy policy,
		(IInputFile, IInputFile) inputFiles)
	{
		switch (policy)
		{
			case ExportInitialDirectoryPolicy.Older:
				if (inputFiles.Item1 is LocalInputFile localInputFile1)
				{
					return Path.GetDirectoryName(localInputFile1.ResourcePath);
				}

				break;
			case ExportInitialDirectoryPolicy.Newer:
				if (inputFiles.Item2 is LocalInputFile localInputFile2)
				{
					return Path.GetDirectoryName(localInputFile2.ResourcePath);
				}

				break;
		}

		return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
	}
    public bool SupportsMultiple => false;
	public bool IsIntegrationExporter => true;
	public string ActionLabel => Label;
	public int FilePathMaxCharacterLimit => 256;
}
