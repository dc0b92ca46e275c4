using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using Lornetec.Dms.InputFile;
using Lornetec.Dms.NetFramework;

namespace Lornetec.CompareTool.CompareSelector.DragAndDrop;

/// <summary>
/// Turns dropped data into input files using the first registered provider that accepts it.
/// </summary>
public class DragAndDropInputFileFactory
{
	private readonly IEnumerable<IDragAndDropProvider> _providers;

	public DragAndDropInputFileFactory(IEnumerable<IDragAndDropProvider> providers)
	{
		_providers = providers;
	}

	/// <summary>
	/// Null when no provider accepts the data. The data object is read on the calling thread,
	/// because drop data is only valid on the thread that received the drop.
	/// </summary>
	public Task<IList<IInputFile>?> CreateAsync(IDataObject data)
	{
		foreach (var provider in _providers)
		{
			if (provider.TryCreate(data, out var inputFiles))
				return Task.FromResult(inputFiles);
		}

		return Task.FromResult<IList<IInputFile>?>(null);
	}
}
