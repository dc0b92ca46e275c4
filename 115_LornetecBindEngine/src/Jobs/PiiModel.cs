namespace Lornetec.Bind.Engine.Jobs;

/// Where the on-demand personal-info (NER) model sits on disk, with the content hashes of its
/// model and vocabulary files
public record PiiModel(string Directory, string ModelSha256, string VocabSha256)
{
	/// Size of the inference thread pool
	public int Threads { get; init; } = 1;
}
