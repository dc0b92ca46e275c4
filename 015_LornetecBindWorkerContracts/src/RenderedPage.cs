namespace Lornetec.Bind.Worker.Contracts;

/// <summary>The task kinds a worker accepts.</summary>
public static class TaskKinds
{
    /// <summary>
    /// Both halves match tasks by these literal strings, so renaming one is not an additive change.
    /// </summary>
    public const string RenderThumbs = "render.thumbs";
    public const string TextExtract = "text.extract";
    public const string TextAlign = "text.align";
    public const string MarkInventory = "mark.inventory";
    public const string VerifyPages = "verify.pages";
    public const string RedactRewrite = "redact.rewrite";
    public const string AssembleBundle = "assemble.bundle";
    public const string AssembleFrontMatter = "assemble.frontMatter";
    public const string ExportWrite = "export.write";
    public const string PiiScan = "pii.scan";
    public const string ConvertOffice = "convert.office";
    public const string ConvertText = "convert.text";
    public const string ConvertPdf = "convert.pdf";
    /// <summary>
    /// The only task kind without a dotted prefix.
    /// </summary>
    public const string Unlock = "unlock";
    public const string TemplateCheck = "template.check";
    // Test kinds: fake.sleep, fake.cpu, fake.allocate, fake.crash
    // and fake.hang simulate slow, busy, memory-hungry, crashing and
    // hung workers.
    public const string FakeSleep = "fake.sleep";
    public const string FakeCpu = "fake.cpu";
    public const string FakeAllocate = "fake.allocate";
    public const string FakeCrash = "fake.crash";
    public const string FakeHang = "fake.hang";
}

/// <summary>Closed and loud — a key not listed here is a
/// programming error, not data.</summary>
public static class TaskOptions
{
    /// <summary>
    /// Adding a key here is additive and needs no WorkerProtocol bump, but renaming one is not.
    /// </summary>
    public const string OutDir = "outDir";
    public const string Checks = "checks";
}

/// <summary>The export option keys that cross the
/// <c>export.write</c> seam.</summary>
public static class ExportWriteOptions
{
    /// <summary>
    /// These keys follow the same rule: a new key needs no protocol bump.
    /// </summary>
    public const string From = "from";
    public const string To = "to";
    public const string Pages = "pages";
    public const string Watermark = "watermark";
    public const string Protect = "protect";
    public const string AllowPrint = "allowPrint";
    public const string AllowCopy = "allowCopy";
    public const string AllowEdit = "allowEdit";
}

// The assemble.bundle steps.
public static class AssemblySteps
{
    /// <summary>
    /// These are step names, not task kinds, and apply only within assemble.bundle.
    /// </summary>
    public const string Stamp = "stamp";
    public const string Assemble = "assemble";
}

// The template.check option keys that cross the seam.
public static class TemplateCheckOptions
{
    public const string Paper = "paper";
}

/// <summary>The closed error vocabulary.</summary>
public static class TaskErrorKeys
{
    /// <summary>
    /// Errors are plain strings, so renaming a key changes what any code compiled against the old
    /// value compares with.
    /// </summary>
    public const string WorkerCrashed = "workerCrashed";
    public const string Timeout = "timeout";
    public const string WorkerUnavailable = "workerUnavailable";
    public const string Corrupt = "corrupt";
    public const string Unsupported = "unsupported";
    public const string NeedsPassword = "needsPassword";
    public const string Internal = "internal";
    public const string Cancelled = "cancelled";
    public const string RedactUnsafe = "redactUnsafe";
    public const string ModelUnavailable = "modelUnavailable";
    public const string MemoryCap = "memoryCap";
}
