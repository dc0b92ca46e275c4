using System.Collections.Generic;
using System.Linq;
using Lornetec.Dms.InputFile;

namespace Lornetec.Dms.Imanage.Adapters;

/// <summary>Prompts the user to select files from imanage.</summary>
public class ImanageInputFileSelector : IInputFileSelector<ImanageFileDescriptor>
{
    private readonly IImanageService _imanageService;

    /// <summary>Constructor.</summary>
    public ImanageInputFileSelector(IImanageService imanageService)
    {
        _imanageService = imanageService;
    }

    /// <summary>Runs the selector and returns the selected files.</summary>
    /// <returns>Files selected from imanage.</returns>
    public IEnumerable<ImanageFileDescriptor> SelectFiles() =>
        _imanageService.SelectFiles()
            switch
            {
                // A failure throws, while any other outcome, such as a cancelled picker, gives an
                // empty selection rather than an error.
                ImanageFailure imanageFailure => throw new InputFileException(imanageFailure.ErrorMessage),
                ImanageSuccess<IEnumerable<ImanageFileDescriptor>> {Result: var fileDescriptors} =>
                    fileDescriptors.ToList(),
                _ => Enumerable.Empty<ImanageFileDescriptor>(),
            };
}
