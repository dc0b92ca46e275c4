using System.Security.Cryptography;
using Lornetec.Bind.Text;
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;

namespace Lornetec.Bind.Pii;

/// <summary>A token classifier with a B/I head: 24 entity types × {B, I} plus the outside label,
/// 49 logits per token. Text is classified in overlapping windows of <see cref="WindowTokens"/>
/// tokens that share <see cref="Overlap"/> tokens.</summary>
public sealed class OnnxPiiModel : IPiiModel, IDisposable
{
    /// <summary>SHA-256 of the <c>model.onnx</c> this model was verified against.</summary>
    public const string KnownModelSha256 =
        "40E94266F077C088D3DDA3E12FE7BE8FAA1CAE862C3E3FE84B799439C509095A";

    /// <summary>SHA-256 of the <c>vocab.txt</c> the model expects.</summary>
    public const string KnownVocabSha256 =
        "07ECED375CEC144D27C900241F3E339478DEC958F92FDDBC551F295C992038A3";

    /// <summary>
    /// This is recorded in every scan result and names the windowing constants below, so it changes
    /// together with them.
    /// </summary>
    public const string WindowingVersion = "w254-o32-v3";
    public const int WindowTokens = 254;
    public const int Overlap = 32;

    /// <summary>Entity types in label order. Label 0 is the outside class; labels 2k + 1 and
    /// 2k + 2 are the B and I labels of type k.</summary>
    private static readonly string[] EntityTypes =
    [
        "AGE", "COORDINATE", "CREDIT_CARD", "DATE_TIME", "EMAIL_ADDRESS", "FINANCIAL",
        "IBAN_CODE", "IMEI", "IP_ADDRESS", "LOCATION", "MAC_ADDRESS", "NRP", "ORGANIZATION",
        "PASSWORD", "PERSON", "PHONE_NUMBER", "TITLE", "URL", "US_BANK_NUMBER",
        "US_DRIVER_LICENSE", "US_ITIN", "US_LICENSE_PLATE", "US_PASSPORT", "US_SSN",
    ];

    private readonly InferenceSession session;
    private readonly WordPieceTokenizer tokenizer;
    /// <summary>
    /// 1 + 2 × 24 = 49 logits per token, which is the stride used to read the output.
    /// </summary>
    private static readonly int LabelCount = 1 + (2 * EntityTypes.Length);

    public OnnxPiiModel(string modelPath, string vocabPath, SessionOptions? options = null)
    {
        tokenizer = WordPieceTokenizer.FromFile(vocabPath);
        session = options is null
            ? new InferenceSession(modelPath)
            : new InferenceSession(modelPath, options);
    }

    /// <summary>In-memory constructor: builds the session from the model bytes and uses an
    /// already-loaded tokenizer.</summary>
    internal OnnxPiiModel(byte[] model, WordPieceTokenizer tokenizer, SessionOptions? options)
    {
        this.tokenizer = tokenizer;
        session = new InferenceSession(model, options);
    }

    public IReadOnlyList<PiiSpan> Detect(PageText page, CancellationToken ct = default)
    {
        var tokens = tokenizer.Tokenize(page.Text);
        // An empty page returns no spans without running the model.
        if (tokens.Count == 0)
        {
            return [];
        }
        (int Label, float Score)[] labels = ClassifyTokens(tokens, ct);
        return Spans.From(page, GroupIntoSpans(tokens, labels));
    }

    private (int Label, float Score)[] ClassifyTokens(IReadOnlyList<WordPieceToken> tokens, CancellationToken ct)
    {
        IReadOnlyList<int> starts = WindowStarts(tokens.Count);
        // Every row has the same width. A page of 100 tokens gives a single row of 102, so short
        // pages are not padded out to 256.
        int windowSize = Math.Min(WindowTokens, tokens.Count) + 2; // [CLS] … [SEP]

        var ids = new long[starts.Count * windowSize];
        var mask = new long[ids.Length];
        for (var w = 0; w < starts.Count; w++)
        {
            int take = Math.Min(WindowTokens, tokens.Count - starts[w]);
            int row = w * windowSize;
            // After this increment, row points at the first text slot, so the padding index and
            // the mask start use row - 1 to get back to the start of the row.
            ids[row++] = tokenizer.Cls;
            for (var i = 0; i < take; i++)
            {
                ids[row + i] = tokens[starts[w] + i].Id;
            }
            ids[row + take] = tokenizer.Sep;
            // Slots after [SEP] stay masked out. Only the last window of a multi-window page can
            // be shorter and need them.
            for (var i = take + 2; i < windowSize; i++)
            {
                ids[row - 1 + i] = tokenizer.Pad;
            }
            Array.Fill(mask, 1L, row - 1, take + 2);
        }
        // Cancellation is checked here, before inference. ct is not passed to the run itself.
        ct.ThrowIfCancellationRequested();

        var shape = new long[] { starts.Count, windowSize };
        using OrtValue input = OrtValue.CreateTensorValueFromMemory(ids, shape);
        using OrtValue attention = OrtValue.CreateTensorValueFromMemory(mask, shape);
        using OrtValue types = OrtValue.CreateTensorValueFromMemory(new long[ids.Length], shape);
        using var run = new RunOptions();
        using IDisposableReadOnlyCollection<OrtValue> output = session.Run(
            run,
            ["input_ids", "attention_mask", "token_type_ids"],
            [input, attention, types],
            ["logits"]);

        ReadOnlySpan<float> logits = output[0].GetTensorDataAsSpan<float>();
        var labels = new (int, float)[tokens.Count];
        var centredness = new int[tokens.Count];
        Array.Fill(centredness, -1);
        for (var w = 0; w < starts.Count; w++)
        {
            int take = Math.Min(WindowTokens, tokens.Count - starts[w]);
            for (var i = 0; i < take; i++)
            {
                // Centredness: distance to the window's nearest edge; each token keeps the
                // prediction from the window where it has the most context around it.
                int edge = Math.Min(i, take - 1 - i);
                int global = starts[w] + i;
                // The comparison is strict, so on a tie the earlier window's prediction stays.
                // Starting from -1 ensures each token takes a label from the first window that
                // covers it.
                if (edge > centredness[global])
                {
                    centredness[global] = edge;
                    // The +1 skips the [CLS] position at the start of the row.
                    labels[global] = Predict(logits.Slice(((w * windowSize) + 1 + i) * LabelCount, LabelCount));
                }
            }
        }
        return labels;
    }

    /// <summary>Window start offsets: consecutive windows share <see cref="Overlap"/> tokens, and
    /// windows are added until the last one reaches the end of the text.</summary>
    internal static IReadOnlyList<int> WindowStarts(int tokens)
    {
        var starts = new List<int> { 0 };
        // With 600 tokens the starts are 0, 222 and 444, a stride of WindowTokens − Overlap. A
        // page of 254 tokens or fewer gets a single window.
        while (starts[^1] + WindowTokens < tokens)
        {
            starts.Add(starts[^1] + WindowTokens - Overlap);
        }
        return starts;
    }

    /// <summary>Argmax of the row plus its softmax confidence: <c>1 / Σ exp(xⱼ − xᵢ)</c>, the
    /// softmax probability of the chosen class.</summary>
    private static (int Label, float Score) Predict(ReadOnlySpan<float> row)
    {
        var best = 0;
        for (var i = 1; i < row.Length; i++)
        {
            // The comparison is strict, so ties go to the lowest label, and an all-equal row
            // yields the outside label.
            if (row[i] > row[best])
            {
                best = i;
            }
        }
        double sum = 0;
        foreach (float value in row)
        {
            // Subtracting the maximum keeps every exponent at or below zero, so exp cannot
            // overflow. The sum is then at least 1, and the score lies in (0, 1].
            sum += Math.Exp(value - row[best]);
        }
        return (best, (float)(1 / sum));
    }

    /// <summary>Groups words into entities: a word spans its subwords and takes the label of its
    /// first subword. Odd labels begin (B) and even labels continue (I) an entity; an I extends
    /// the open entity when the type matches, otherwise it starts a new one. Label 0 closes the
    /// open entity. The entity's score is the mean of its words' scores.</summary>
    private static List<Entity> GroupIntoSpans(
        IReadOnlyList<WordPieceToken> tokens,
        (int Label, float Score)[] labels)
    {
        var result = new List<Entity>();
        Entity? open = null;
        for (var index = 0; index < tokens.Count; index++)
        {
            int start = tokens[index].Start;
            int end = tokens[index].End;
            (int label, float score) = labels[index];
            // Continuation subwords widen the word to their end. Their own labels are ignored.
            while (index + 1 < tokens.Count && tokens[index + 1].Continues)
            {
                end = tokens[++index].End;
            }
            if (label == 0)
            {
                open = null;
                continue;
            }
            string type = EntityTypes[(label - 1) / 2];
            if ((label - 1) % 2 == 1 && open is { } current && current.Type == type)
            {
                // Entity is a value type, so the updated copy is written back into the list, and
                // open is kept equal to the last element.
                result[^1] = current with { End = end, ScoreSum = current.ScoreSum + score, Words = current.Words + 1 };
                open = result[^1];
            }
            else
            {
                open = new Entity(type, start, end, score, 1);
                result.Add(open.Value);
            }
        }
        return result;
    }

    public void Dispose() => session.Dispose();
}

/// <summary>One grouped entity; <see cref="Score"/> is the mean of its per-word scores.</summary>
internal readonly record struct Entity(string Type, int Start, int End, float ScoreSum, int Words)
{
    /// <summary>
    /// Every entity built here has at least one word, so the division is always defined.
    /// </summary>
    public float Score => ScoreSum / Words;
}

/// <summary>The privacy-only document scan: every page through the loaded model, the spans of all
/// pages collected in page order, progress ticking once per page.</summary>
public static class PiiScan
{
    public static PiiScanResult Run(
        DocumentText text, string textHash, PiiSession session, Action<int, int> progress, CancellationToken ct)
    {
        var spans = new List<PiiSpan>();
        for (var index = 0; index < text.Pages.Count; index++)
        {
            ct.ThrowIfCancellationRequested();
            spans.AddRange(session.Model.Detect(text.Pages[index], ct));
            // Progress is reported after each page completes, counting from 1 up to the page
            // total.
            progress(index + 1, text.Pages.Count);
        }
        return new PiiScanResult(textHash, session.ModelSha256, OnnxPiiModel.WindowingVersion, spans);
    }
}
