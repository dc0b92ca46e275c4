/*
 * Exposes the modified date and modified-by information as ready-made text.
 */
namespace Lornetec.Dms.InputFile;

public interface IInputFileMetadata
{
    string ModifiedDateText { get; }

    string ModifiedByText { get; }
}
