/*
 * Checks how comparison messages turn into properties and reply bodies, and how local storage
 * saves, loads, deletes and downloads files. Message and S3File build a CompareMessage from two
 * ComparisonFile values whose only location is an S3 key. LocalFacade wires a FileAccessFacade in
 * local mode over _root, and a test sees that same StorageConfig through the out parameter. xUnit
 * creates a new instance for each test, so each test gets its own GUID-named folder, which Dispose
 * removes.
 */
using System.Text;
using Lornetec.CompareMessaging;
using Lornetec.CompareMessaging.FileAccessUtils;
using Lornetec.CompareMessaging.FileAccessUtils.Exceptions;
using Lornetec.CompareMessaging.FileAccessUtils.S3;
using Lornetec.CompareMessaging.Messages;
using Lornetec.Utilities.NetStandard;
using AssertionFailedException = Lornetec.Utilities.NetStandard.Diagnostics.AssertionFailedException;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Lornetec.Runner.Tests;

// Message building/serialization rules and the local-storage side of file access; nothing here
// touches the network (the S3 client is built but never called in local mode).
public class CompareMessagingRulesTests : IDisposable
{
    /// <summary>
    /// The "N" format gives 32 hex digits with no hyphens, so the folder name is unique for each
    /// test instance.
    /// </summary>
    private readonly string _root = Path.Combine(Path.GetTempPath(), "lornetec-136-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        // Tests that never write leave no folder, and deleting a missing directory would throw.
        if (System.IO.Directory.Exists(_root))
            System.IO.Directory.Delete(_root, recursive: true);
    }

    /// <summary>
    /// Only the S3 location is filled; the URL-like third argument and the path-like fifth stay
    /// null, because a file with two locations is refused.
    /// </summary>
    private static ComparisonFile S3File(string key, string ext = ".pdf")
        => new ComparisonFile("doc", ext, null, new S3Location("bucket", key), null);

    /// <summary>
    /// pageLimit stays null unless a test passes one, as the refusal test does with 0.
    /// </summary>
    private static CompareMessage Message(ComparisonFile left, ComparisonFile right, int? pageLimit = null)
        => new CompareMessage("acct", "cmp1", "reply.task", left, right, "root", pageLimit: pageLimit);

    /// <summary>
    /// The paths resolver goes both to LocalFilesAccess and directly to the facade, so the two
    /// share one root.
    /// </summary>
    private FileAccessFacade LocalFacade(out StorageConfig config)
    {
        config = new StorageConfig { StorageType = StorageType.Local, localStorageRoot = _root };
        var paths = new LocalPathsResolver(config);
        var keys = new ResultsKeyResolver();
        var s3 = new S3Client(new AmazonS3ClientFactory(new AwsConfig()), keys, config);
        return new FileAccessFacade(config, s3, new LocalFilesAccess(paths, keys), new UrlFileDownloader(), paths);
    }

    [Fact]
    public void Properties_carry_the_first_segment_of_slashed_s3_keys_only()
    {
        // The left key holds slashes and the right key none; only the left key yields a property,
        // holding its text before the first slash.
        var message = Message(S3File("2021-05-03/abc/left.pdf"), S3File("right.pdf"));

        // AsProperties yields name/value tuples; ToDictionary would throw if a name appeared
        // twice.
        var properties = message.AsProperties().ToDictionary(p => p.Item1, p => p.Item2);

        Assert.Equal("2021-05-03", properties["S3LocationLeft"]);
        Assert.False(properties.ContainsKey("S3LocationRight"));
        Assert.Equal("False", properties["IsOfficeComparison"]);
        // The account and comparison id are joined with a slash: "acct" and "cmp1" give
        // "acct/cmp1".
        Assert.Equal("acct/cmp1", message.ExtendedComparisonId);
    }

    [Fact]
    public void A_non_pdf_side_makes_it_an_office_comparison()
    {
        // A .docx on one side is enough to set the flag to True, even though the other side is a
        // PDF.
        var properties = Message(S3File("a/left.docx", ".docx"), S3File("b/right.PDF", ".PDF")).AsProperties();

        Assert.Contains(("IsOfficeComparison", "True"), properties);
    }

    [Fact]
    public void Zero_page_limit_and_files_with_two_locations_are_refused()
    {
        // A page limit of 0 is rejected when the message is built.
        Assert.Throws<AssertionFailedException>(() => Message(S3File("l.pdf"), S3File("r.pdf"), pageLimit: 0));
        // A URL and a local path set together are rejected when the file is built.
        Assert.Throws<AssertionFailedException>(() => new ComparisonFile("doc", ".pdf", "http://example.invalid/doc.pdf", null, "doc.pdf"));
    }

    [Fact]
    public void Failure_reply_names_the_side_specific_error_and_moves_error_details_out()
    {
        var message = Message(S3File("l.pdf"), S3File("r.pdf"));

        // The right-side failure carries a limit of 1000 and a size of 2000; the limit shows up as
        // file_size_limit in the body.
        var complete = ComparisonCompleteMessage.ComparisonFailedFileTooLarge(message, Side.Right, "http://x/r.pdf", 1000, 2000, "too big");
        // The reply body is UTF-8 JSON; it names the message's reply task and passes the account
        // and comparison id as positional args.
        var body = JObject.Parse(Encoding.UTF8.GetString(complete.ToCeleryTaskReply().ReplyBody!));

        Assert.True(complete.Failed);
        Assert.Equal(ComparisonErrorKind.RightFileTooLarge, complete.ErrorKind);
        Assert.Equal("reply.task", (string)body["task"]!);
        Assert.Equal(new[] { "acct", "cmp1" }, body["args"]!.ToObject<string[]>());
        var kwargs = body["kwargs"]!;
        Assert.Equal("RightFileTooLarge", (string)kwargs["error_kind"]!);
        Assert.Equal("too big", (string)kwargs["error_details"]!);
        // error_details appears at the top level of kwargs and is null inside error_information,
        // so it has been moved out rather than copied.
        Assert.Null(kwargs["error_information"]!["error_details"]);
        Assert.Equal(1000, (long)kwargs["error_information"]!["file_size_limit"]!);
        // The message's own error data keeps its details.
        Assert.Equal("too big", complete.ErrorData["error_details"]);
    }

    [Fact]
    public void Keys_resolve_under_the_account_and_comparison_in_local_storage()
    {
        var config = new StorageConfig { StorageType = StorageType.Local, localStorageRoot = _root };

        var key = new ResultsKeyResolver().KeyForComparison("acct", "cmp1") + "/out.json";
        var path = new LocalPathsResolver(config).KeyToLocalFilePath(key);

        Assert.Equal("acct/cmp1/out.json", key);
        // Each key segment becomes a directory under the root; GetFullPath normalises the expected
        // path in the same way.
        Assert.Equal(Path.GetFullPath(Path.Combine(_root, "acct", "cmp1", "out.json")), path);
        Assert.True(config.IsLocalStorageMode);
    }

    [Fact]
    public async Task Local_save_load_exists_and_delete_round_trip()
    {
        var facade = LocalFacade(out _);
        var key = "acct/cmp1/result.json";

        // The anonymous object is serialised to JSON on save, which is why the loaded bytes parse
        // back to answer 42.
        await facade.Save(new FileSaveParams { Key = key, SourceDataRaw = new { answer = 42 }, SaveLocally = true });

        Assert.True(facade.FileExists(key));
        var json = JObject.Parse(Encoding.UTF8.GetString(await facade.Load(key, CancellationToken.None)));
        Assert.Equal(42, (int)json["answer"]!);

        // Deleting by account and comparison removes the file saved under the "acct/cmp1" prefix.
        await facade.DeleteComparisonFiles(new ComparisonDeleteParams("acct", "cmp1"));
        Assert.False(facade.FileExists(key));
    }

    [Fact]
    public async Task Local_delete_refuses_blank_identifiers()
    {
        var facade = LocalFacade(out _);

        // A comparison id of only whitespace counts as blank and throws
        // ArgumentOutOfRangeException.
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => facade.DeleteComparisonFiles(new ComparisonDeleteParams("acct", " ")));
    }

    [Fact]
    public async Task Disk_download_refuses_paths_outside_the_root_and_files_over_the_limit()
    {
        var facade = LocalFacade(out _);
        // The root folder is created here so that the 100-byte file can be written inside it.
        System.IO.Directory.CreateDirectory(_root);
        await System.IO.File.WriteAllBytesAsync(Path.Combine(_root, "big.pdf"), new byte[100]);

        // "../outside.pdf" resolves above _root, so it is refused with
        // UnauthorizedAccessException.
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() =>
            facade.TryDownload(new ComparisonFile("x", ".pdf", null, null, "../outside.pdf"), _root));

        // With a limit of 10, the 100-byte file is refused, and the exception reports the file's
        // real size of 100.
        var tooLarge = await Assert.ThrowsAsync<FileSizeLimitExceededException>(() =>
            facade.TryDownload(new ComparisonFile("big", ".pdf", null, null, "big.pdf"), _root, fileSizeLimit: 10));
        Assert.Equal(100, tooLarge.FileSize);

        // With no limit, the same file downloads whole: 100 bytes.
        Assert.Equal(100, (await facade.TryDownload(new ComparisonFile("big", ".pdf", null, null, "big.pdf"), _root)).Length);
    }
}
