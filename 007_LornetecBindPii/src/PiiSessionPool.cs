/*
 * Pools ONNX PII model sessions per model pin: a spec's model and vocab files are read, checked
 * against their SHA-256 pins and cached as a Loaded entry that every session built for that spec
 * shares. Rent hands out an idle session or builds a new one outside the lock, and disposing the
 * returned PiiSession lease gives the model back through Return. Once the pool is disposed, models
 * that come back are disposed instead of kept.
 */
using System.Security.Cryptography;
using Lornetec.Bind.Text;
using Microsoft.ML.OnnxRuntime;

namespace Lornetec.Bind.Pii;

/// <summary>Contract for one model pin: the file's SHA256 and the vocab's.</summary>
/// <remarks><see cref="Threads"/> is pool policy, not integrity; it never selects
/// a model.</remarks>
public sealed record PiiModelSpec(string Directory, string Sha256, string VocabSha256, int Threads);

/// <summary>Model or vocab file can't be read, verified against its pin, or loaded.</summary>
public sealed class PiiModelUnavailableException(string message, Exception? inner = null)
    : Exception(message, inner);

/// <summary>Thread-safe pool of ONNX sessions.</summary>
public sealed class PiiSessionPool : IDisposable
{
    public const string ModelFile = "model_int8.onnx";
    public const string VocabFile = "vocab.txt";

    /// <summary>
    /// Keys compare by record value equality across all four spec fields, Threads included.
    /// </summary>
    private readonly Dictionary<PiiModelSpec, Loaded> loaded_per_pin = [];

    private readonly Lock guard = new();

    /// <summary>
    /// Counts models built by Rent and not yet disposed by the pool, whether idle or leased.
    /// </summary>
    private int session_count;

    private bool dead;

    /// <summary>
    /// The vocab bytes are split into lines for the tokenizer. A KeyNotFoundException raised while
    /// building it is rethrown as PiiModelUnavailableException.
    /// </summary>
    private static Loaded BuildLoaded(PiiModelSpec spec)
    {
        var (model, modelDigest) = VerifiedBytes(spec.Directory, ModelFile, spec.Sha256);
        var (vocab, _) = VerifiedBytes(spec.Directory, VocabFile, spec.VocabSha256);

        try
        {
            using var reader = new StreamReader(new MemoryStream(vocab));
            var lines = new List<string>();

            while (reader.ReadLine() is { } line)
            {
                lines.Add(line);
            }

            return new Loaded(model, modelDigest, new WordPieceTokenizer(lines));
        }
        catch (KeyNotFoundException notFound)
        {
            throw new PiiModelUnavailableException(
                $"vocab.txt lacks a special token: {notFound.Message}",
                notFound
            );
        }
    }

    /// <summary>
    /// Only IO and access errors are wrapped; other exceptions from reading the path propagate
    /// unchanged.
    /// </summary>
    private static (byte[] Bytes, string Digest) VerifiedBytes(
        string directory,
        string file,
        string expected
    )
    {
        byte[] bytes;

        try
        {
            bytes = File.ReadAllBytes(Path.Combine(directory, file));
        }
        catch (Exception exception)
            when (exception is IOException or UnauthorizedAccessException)
        {
            throw new PiiModelUnavailableException(
                $"{file} unreadable: {exception.Message}",
                exception
            );
        }

        // Convert.ToHexString yields uppercase hex, so the ignore-case comparison lets a lowercase
        // pin such as "ab12…" match "AB12…".
        var digest = Convert.ToHexString(SHA256.HashData(bytes));

        if (!digest.Equals(expected, StringComparison.OrdinalIgnoreCase))
        {
            throw new PiiModelUnavailableException(
                $"{file} SHA-256 {digest}, expected {expected}"
            );
        }

        return (bytes, digest);
    }

    private static OnnxPiiModel BuildModel(PiiModelSpec spec, Loaded loaded)
    {
        // The options object is disposed once the constructor returns. Each session gets
        // spec.Threads intra-op threads and runs operators sequentially.
        using var options = new SessionOptions
        {
            IntraOpNumThreads = spec.Threads,
            InterOpNumThreads = 1,
            ExecutionMode = ExecutionMode.ORT_SEQUENTIAL,
            EnableCpuMemArena = false,
        };

        try
        {
            return new OnnxPiiModel(loaded.Model, loaded.Tokenizer, options);
        }
        catch (Exception exception)
            when (exception is OnnxRuntimeException or KeyNotFoundException)
        {
            throw new PiiModelUnavailableException(
                $"model won't load: {exception.Message}",
                exception
            );
        }
    }

    public PiiSession Rent(PiiModelSpec spec)
    {
        Loaded? loaded;

        lock (guard)
        {
            ObjectDisposedException.ThrowIf(dead, this);

            // Fast path: reuse an idle model for this spec without building anything.
            if (loaded_per_pin.TryGetValue(spec, out loaded)
                && loaded.Idle.TryPop(out var available))
            {
                return new PiiSession(this, loaded, available);
            }
        }

        // Slow path runs outside the lock, so concurrent renters may each verify the files and
        // build their own Loaded.
        loaded ??= BuildLoaded(spec);
        var model = BuildModel(spec, loaded);

        lock (guard)
        {
            // The first Loaded stored for the spec wins, and the new model is leased against it so
            // all leases share one Idle stack. Both copies passed the same pins.
            if (!loaded_per_pin.TryAdd(spec, loaded))
            {
                loaded = loaded_per_pin[spec];
            }

            session_count += 1;
        }

        return new PiiSession(this, loaded, model);
    }

    /// <summary>
    /// While the pool is alive the model goes back on its pin's stack. After Dispose it is
    /// uncounted and disposed outside the lock.
    /// </summary>
    internal void Return(Loaded loaded, OnnxPiiModel model)
    {
        lock (guard)
        {
            if (!dead)
            {
                loaded.Idle.Push(model);
                return;
            }

            session_count -= 1;
        }

        model.Dispose();
    }

    public static string RuntimeVersion =>
        typeof(InferenceSession).Assembly.GetName().Version?.ToString() ?? "?";

    public int Sessions
    {
        get
        {
            lock (guard)
            {
                return session_count;
            }
        }
    }

    /// <summary>
    /// Idle models are collected under the lock and disposed after it. Leased models are disposed
    /// later, when their leases come back through Return.
    /// </summary>
    public void Dispose()
    {
        List<OnnxPiiModel> retired;

        lock (guard)
        {
            dead = true;
            retired = [.. loaded_per_pin.Values.SelectMany(loaded => loaded.Idle)];
            loaded_per_pin.Clear();
            session_count -= retired.Count;
        }

        foreach (var model in retired)
        {
            model.Dispose();
        }
    }

    internal sealed record Loaded(
        byte[] Model,
        string Sha256,
        WordPieceTokenizer Tokenizer
    )
    {
        /// <summary>
        /// LIFO, so the most recently returned model is rented first. It is only touched under the
        /// pool's lock.
        /// </summary>
        public Stack<OnnxPiiModel> Idle { get; } = new();
    }
}

/// <summary>Lease one session; Dispose returns it.</summary>
/// <remarks>Any number of concurrent leases per pin.</remarks>
public sealed class PiiSession : IDisposable
{
    private readonly PiiSessionPool pool;

    private readonly PiiSessionPool.Loaded pin;

    public OnnxPiiModel Model { get; }

    public string ModelSha256 => pin.Sha256;

    internal PiiSession(
        PiiSessionPool pool,
        PiiSessionPool.Loaded pin,
        OnnxPiiModel model
    )
    {
        this.pool = pool;
        this.pin = pin;
        Model = model;
    }

    public void Dispose()
    {
        // The atomic swap makes Dispose run once even when called concurrently, so a model is
        // never pushed twice.
        if (Interlocked.Exchange(ref pickled, 1) != 0)
        {
            return;
        }

        pool.Return(pin, Model);
    }

    /// <summary>
    /// 0 while leased, 1 once disposed.
    /// </summary>
    private int pickled;
}
