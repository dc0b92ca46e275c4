/*
 * Carries marks from an old master to a new one by dispatching worker tasks for page-text
 * extraction, text alignment and image inventory, then placing each mark against the results. Each
 * task's output is first looked up in the artefact store under a key built from the task kind, its
 * inputs and the tool value. On a miss the task is dispatched, and its first output is adopted and
 * remembered under that key. All tasks of one call share one scratch directory, which is removed
 * whether the call succeeds or throws. Once both masters are found, every requested mark gets
 * exactly one placement, placed or not.
 */
using Lornetec.Bind.Engine.Jobs;
using Lornetec.Bind.Engine.Operations;
using Lornetec.Bind.Text;
using Lornetec.Bind.Types;
using Lornetec.Bind.Worker.Contracts;

namespace Lornetec.Bind.Engine.Workers;

/// <summary>Aligns the carried marks against a run's own text artefacts. Page text is
/// extracted from each master and aligned to the new revision, image inventories are
/// taken, and then the marks are placed. The aligner removes its own scratch directory
/// on the way out.</summary>
public sealed class WorkerCarryAligner(CarryAlignerOptions options) : ICarryAligner
{
  /// <summary>A placement with a match under this stays off the master — what is left
  /// of a mark that has lost the place it belongs.</summary>
  public const float MinQuality = 0.8f;

  /// <summary>
  /// Extraction and inventory tasks share this timeout. Alignment instead scales its timeout with
  /// page count.
  /// </summary>
  private static readonly TimeSpan ExtractTimeout = TimeSpan.FromSeconds(210);
  /// <summary>
  /// This value is part of every cache key, so a different value produces keys that no longer match
  /// earlier stored results.
  /// </summary>
  private static readonly string InventoryTool = WorkerVersion.Of(typeof(WorkerCarryAligner).Assembly);

  public async Task<IReadOnlyList<CarryPlacement>> AlignAsync(
    CarryAlignRequest request, CancellationToken ct)
  {
    var store = new ArtefactStore(options.Root);
    // Without a preparation step, Resolve passes the requested hashes through unchanged.
    var prepared = options.Prepared is null ? null : await options.Prepared(ct).ConfigureAwait(false);
    // The new master is only looked up when the old one exists. If either hash is invalid or its
    // file is absent, the call returns an empty list without dispatching anything.
    var oldMaster = Source(store, Resolve(prepared, request.FromSha256));
    var newMaster = oldMaster is null ? null : Source(store, Resolve(prepared, request.ToSha256));
    if (oldMaster is null || newMaster is null) return [];

    // A fresh name per call keeps concurrent alignments from sharing one output directory.
    var outDir = Path.Combine(options.Root, "tmp", $"align-{Guid.NewGuid():N}");
    try
    {
      var oldText = await ExtractAsync(store, oldMaster, outDir, ct).ConfigureAwait(false);
      var newText = await ExtractAsync(store, newMaster, outDir, ct).ConfigureAwait(false);
      // Alignment is keyed by the stored hashes of both extracted texts, so it must follow both
      // extractions.
      var alignment = await AlignedAsync(store, oldText, newText, outDir, ct).ConfigureAwait(false);
      var carry = new Carry(alignment, oldText.Text, newText.Text);

      // Either inventory may be null. Place then skips the image-based anchors that need it.
      var oldImages = await InventoryAsync(store, oldMaster, oldText.Text, outDir, ct).ConfigureAwait(false);
      var newImages = await InventoryAsync(store, newMaster, newText.Text, outDir, ct).ConfigureAwait(false);

      return [.. request.Marks.Select(m => Place(carry, m, oldImages, newImages))];
    }
    finally { EngineScratch.Remove(outDir); }
  }

  /// <summary>Aligns two page texts on their own; both are stored first so the alignment
  /// is cached like any other.</summary>
  public async Task<TextAlignment> AlignTextAsync(
    DocumentText oldText, DocumentText newText, CancellationToken ct)
  {
    var store = new ArtefactStore(options.Root);
    var outDir = Path.Combine(options.Root, "tmp", $"align-{Guid.NewGuid():N}");
    try
    {
      return await AlignedAsync(store, Stored(store, oldText), Stored(store, newText), outDir, ct).ConfigureAwait(false);
    }
    finally { EngineScratch.Remove(outDir); }
  }

  /// <summary>
  /// The hash that Put returns for the serialised JSON stands in for the text in the alignment key
  /// and task inputs.
  /// </summary>
  private static StoredText Stored(ArtefactStore store, DocumentText text)
  {
    using var buffer = new MemoryStream();
    new DocumentTextJson().Write(text, buffer);
    return new StoredText(store.Put(buffer.ToArray()), text);
  }

  /// <summary>
  /// Yields null for a malformed hash or a missing file, so callers only ever get usable sources.
  /// </summary>
  private static string? Source(ArtefactStore store, string? sha256) =>
    Sha256Hex.IsValid(sha256) && File.Exists(store.PathOf(sha256!)) ? sha256 : null;

  private async Task<StoredText> ExtractAsync(
    ArtefactStore store, string source, string outDir, CancellationToken ct)
  {
    var key = ArtefactStore.Key(["text.extract", source, "2", InventoryTool]);
    var done = store.Find(key);
    if (done is null)
    {
      // The task id joins the scratch folder name with the first 12 characters of the source hash.
      // That slice is always available because Source accepted only valid SHA-256 hex.
      var task = TaskSpec.Of(
        Path.GetFileName(outDir) + "-t-" + source[..12], "text.extract", ExtractTimeout,
        new Dictionary<string, string> { ["outDir"] = outDir },
        [new TaskInput(source, store.PathOf(source))]);
      // Completed throws on failure or on empty output, so nothing is remembered under the key in
      // those cases.
      var completed = Completed(await options.Run(new DispatchRequest(task, PriorityClass.P1), ct, null).ConfigureAwait(false));
      done = store.Adopt(completed.Outputs[0]);
      store.Remember(key, done);
    }
    await using var stream = store.OpenRead(done);
    return new StoredText(done, new DocumentTextJson().Read(stream));
  }


  /// <summary>Page-text alignments are expensive and deterministic, so they are stored by key.</summary>
  private async Task<TextAlignment> AlignedAsync(
    ArtefactStore store, StoredText oldText, StoredText newText,
    string outDir, CancellationToken ct)
  {
    var key = ArtefactStore.Key(
      ["text.align", oldText.Hash, newText.Hash, InventoryTool]);
    var done = store.Find(key);
    if (done is null)
    {
      // The timeout is 10 seconds plus 0.05 per page. For example, 40 old and 60 new pages give 10
      // + 0.05 × 100 = 15 seconds.
      var task = TaskSpec.Of(
        Path.GetFileName(outDir) + "-a", "text.align",
        TimeSpan.FromSeconds(10 + 0.05 * (oldText.Text.Pages.Count + newText.Text.Pages.Count)),
        new Dictionary<string, string> { ["outDir"] = outDir },
        [
          new TaskInput(oldText.Hash, store.PathOf(oldText.Hash)),
          new TaskInput(newText.Hash, store.PathOf(newText.Hash))
        ]);
      var completed = Completed(await options.Run(new DispatchRequest(task, PriorityClass.P1), ct, null).ConfigureAwait(false));
      done = store.Adopt(completed.Outputs[0]);
      store.Remember(key, done);
    }
    await using var stream = store.OpenRead(done);
    return TextAlignmentJson.Read(stream);
  }

  private async Task<MarkInventory?> InventoryAsync(
    ArtefactStore store, string source, DocumentText text, string outDir, CancellationToken ct)
  {
    // Only the listed exception types become a null inventory, letting placement continue without
    // images. Any other exception, cancellation included, propagates.
    try
    {
      var key = ArtefactStore.Key(["inventory", source, "bx455/1", "2", InventoryTool]);
      var done = store.Find(key);
      if (done is null)
      {
        var task = TaskSpec.Of(
          Path.GetFileName(outDir) + "-i-" + source[..12], "mark.inventory", ExtractTimeout,
          new Dictionary<string, string> { ["outDir"] = outDir },
          [new TaskInput(source, store.PathOf(source))]);
        var completed = Completed(await options.Run(new DispatchRequest(task, PriorityClass.P1), ct, null).ConfigureAwait(false));
        done = store.Adopt(completed.Outputs[0]);
        store.Remember(key, done);
      }
      await using var stream = store.OpenRead(done);
      // The JSON is read even when it came from the cache, so the check below covers stale entries
      // too.
      var inventory = MarkInventoryJson.Read(stream);
      // A stored derivation of a different master or of a different document than the one at hand.
      return inventory.InputHash == source && inventory.PageCount == text.Pages.Count ? inventory : null;
    }
    catch (Exception exception) when (exception is InvalidOperationException or InvalidDataException or System.Text.Json.JsonException or IOException)
    {
      return null;
    }
  }

  /// <summary>A carried mark placed on the new master, or left unplaced when no anchor
  /// holds or the match falls under <see cref="MinQuality"/>.</summary>
  private static CarryPlacement Place(
    Carry carry, CarriedMarkRef mark, MarkInventory? oldImages, MarkInventory? newImages)
  {
    // The mark's page is matched by page number in the old text. A page that is not present leaves
    // the mark unanchored.
    var oldPage = carry.Old.Document.Pages.FirstOrDefault(p => p.Page == mark.Page);
    var glyphs = mark.Intent?.Glyphs is { } encoded ? GlyphSet.Decode(encoded) : null;
    // Rectangles from the intent take precedence over the mark's own.
    var rects = mark.Intent?.Rects ?? mark.Rects;
    // The anchor is picked in order. No page or no anchor gives null, then a page anchor, then
    // rectangle capture if the mark has no glyphs (this needs rects and known images on that
    // page), and otherwise the text selection.
    IReadOnlyList<Anchor>? anchors = oldPage is null || mark.Anchor == MarkAnchor.None ? null
      : mark.Anchor == MarkAnchor.Page ? CarryPlanner.PageAnchor(carry, oldPage.Page, oldImages) is { } page ? [page] : null
      : glyphs is null ? rects.Count == 0 || oldImages is null || !oldImages.ImagesKnown(oldPage.Page) ? null
      : AnchorCapture.Capture(oldPage, [.. rects.Select(r => Quad.FromRect((float)r.X, (float)r.Y, (float)r.W, (float)r.H))], oldImages.Images)
      : SelectionAnchor(oldPage, glyphs) is { } selection ? [AnchorCapture.Of(oldPage, selection)]
      : null;
    if (anchors is null) return new(mark.MarkId, false, null, null, null, null);
    // A quality of 0.79, for example, is under MinQuality and returns the same unplaced result as
    // a missing anchor.
    if (CarryPlanner.Place(carry, anchors, oldImages, newImages, glyphs is not null) is not Placement.Placed placed
      || placed.Quality < MinQuality) return new(mark.MarkId, false, null, null, null, null);
    // Quality is rounded to three places, so 0.83456 is reported as 0.835.
    return new(
      mark.MarkId, true, Math.Round(placed.Quality, 3), placed.Page,
      [.. placed.Rects.Select(ToRect)],
      placed.Glyphs is null ? null : new() { Glyphs = GlyphSet.Encode(placed.Glyphs) });
  }

  /// <summary>A mark's assigned glyphs placed in its old page's text layer, when that is
  /// possible; otherwise <c>null</c> and the caller takes the image route.</summary>
  private static TextRange? SelectionAnchor(PageText page, IReadOnlyList<GlyphId> glyphs)
  {
    if (glyphs is not { Count: > 0 }) return null;
    var matched = page.Glyphs.Where(g => g.Id is { } id && glyphs.Contains(id)).ToList();
    // Every selected glyph has to be found on this page.
    if (matched.Select(g => g.Id).Distinct().Count() != glyphs.Distinct().Count()) return null;
    // The range runs from the earliest start to the latest end, which includes any unselected text
    // between them. Glyphs at 5–8 and 10–12 give start 5 and length 7.
    var start = matched.Min(g => g.TextStart);
    var end = matched.Max(g => g.TextStart + g.TextLength);
    return end > start ? new TextRange(page.Page, start, end - start) : null;
  }

  private static PdfRect ToRect(Quad q)
  {
    // The result is the axis-aligned bounding box of the four corners. A rotated quad becomes the
    // smallest upright rectangle that contains it.
    var left = Math.Min(Math.Min(q.P0.X, q.P1.X), Math.Min(q.P2.X, q.P3.X));
    var right = Math.Max(Math.Max(q.P0.X, q.P1.X), Math.Max(q.P2.X, q.P3.X));
    var bottom = Math.Min(Math.Min(q.P0.Y, q.P1.Y), Math.Min(q.P2.Y, q.P3.Y));
    var top = Math.Max(Math.Max(q.P0.Y, q.P1.Y), Math.Max(q.P2.Y, q.P3.Y));
    return new() { X = left, Y = bottom, W = right - left, H = top - bottom };
  }

  /// <summary>Document text together with the hash of its stored form.</summary>
  private sealed record StoredText(string Hash, DocumentText Text);

  private static string? Resolve(SourcePreparation? preparation, string? sha256)
  {
    // A prepared source's S1Hash is used before its Hash. A hash with no prepared entry passes
    // through unchanged.
    var prepared = sha256 is null ? null : preparation?.Find(sha256);
    return prepared is null ? sha256 : prepared.S1Hash ?? prepared.Hash;
  }

  /// <summary>
  /// A failure reported as cancelled is raised as cancellation rather than an error, so callers can
  /// tell the two apart.
  /// </summary>
  private static TaskEvent.Completed Completed(TaskEvent e) => e switch
  {
    TaskEvent.Completed { Outputs.Length: > 0 } c => c,
    TaskEvent.Failed { ErrorKey: "cancelled" } => throw new OperationCanceledException(),
    TaskEvent.Failed f => throw new InvalidOperationException($"{f.TaskId}: {f.ErrorKey} {f.Details}"),
    _ => throw new InvalidOperationException($"{e.TaskId}: no output")
  };
}
