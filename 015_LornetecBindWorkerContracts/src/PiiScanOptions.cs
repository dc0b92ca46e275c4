/*
 * Defines string keys for PII scan options, a default thread count, and a warm-model key builder.
 */
namespace Lornetec.Bind.Worker.Contracts;

public static class PiiScanOptions
{
    public const string ModelDir = "modelDir";
    public const string ModelSha256 = "modelSha256";
    public const string VocabSha256 = "vocabSha256";
    public const string Threads = "threads";
    public const int DefaultThreads = 1;

    /// <summary>
    /// Uppercases the hash so differing hex casings yield one key.
    /// </summary>
    public static string WarmModel(string sha256)
        => "pii:" + sha256.ToUpperInvariant();
}
