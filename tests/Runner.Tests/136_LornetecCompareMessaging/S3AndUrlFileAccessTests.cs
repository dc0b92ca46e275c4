/*
 * Exercises FileAccessFacade in S3 mode and its URL downloads. The constructor fills an IoC
 * container with the S3 module, a StorageConfig naming the bucket and the file-access services,
 * starts it and resolves the facade. Every key a test writes lives under "acct/<_comparisonId>",
 * so Dispose can delete that comparison's files before disposing the container. The URL tests
 * serve bytes from a minimal ASP.NET Core server on a loopback port.
 */
using System.Net;
using Autofac;
using Lornetec.CompareMessaging.FileAccessUtils;
using Lornetec.CompareMessaging.FileAccessUtils.Exceptions;
using Lornetec.CompareMessaging.FileAccessUtils.S3;
using Lornetec.CompareMessaging.Messages;
using Lornetec.Ioc;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Xunit;

namespace Lornetec.Runner.Tests;

// File access in S3 mode against the S3 stand-in (stubs/s3rver), which .ci/run starts with the bucket
// below and points the SDK at (AWS_ENDPOINT_URL_S3 and the AWS_* credentials and region); and URL
// downloads from a file served on localhost here.
public class S3AndUrlFileAccessTests : IDisposable
{
    // The bucket of examples/CompareFilesExample's settings, which .ci/run creates in the stand-in.
    private const string Bucket = "lornetec-diffs";

    /// <summary>
    /// A fresh id for each test instance keeps keys from different tests apart and limits Dispose's
    /// delete to this test's files.
    /// </summary>
    private readonly string _comparisonId = Guid.NewGuid().ToString("N");
    private readonly IocContainer _container = new();
    private readonly FileAccessFacade _facade;

    public S3AndUrlFileAccessTests()
    {
        // Without the endpoint variable every test fails at construction, with a message naming
        // the missing variable.
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL_S3")))
            throw new InvalidOperationException("AWS_ENDPOINT_URL_S3 is not set: start the S3 stand-in (stubs/s3rver) as .ci/run does.");

        // As the settings and S3Module do: the storage settings name the bucket, the AWS settings carry
        // no keys, so the SDK takes its credentials and endpoint from the environment.
        _container.Load(new S3Module());
        // Registered on the underlying builder as a ready instance; S3 mode sends saves, loads and
        // deletes to the named bucket.
        _container.Builder.RegisterInstance(new StorageConfig { StorageType = StorageType.S3, awsDiffBucketName = Bucket });
        _container.RegisterSingleton<LocalPathsResolver>();
        _container.RegisterSingleton<LocalFilesAccess>();
        _container.RegisterSingleton<IUrlFileDownloader, UrlFileDownloader>();
        _container.RegisterSingleton<FileAccessFacade>();
        // All registrations are made before Start, and the facade is resolved only after it.
        _container.Start();
        _facade = _container.Get<FileAccessFacade>();
    }

    public void Dispose()
    {
        // Dispose is synchronous, so the async delete is blocked on; it runs even for tests that
        // saved nothing.
        _facade.DeleteComparisonFiles(new ComparisonDeleteParams("acct", _comparisonId)).GetAwaiter().GetResult();
        _container.Dispose();
    }

    private async Task<S3Location> SaveToS3(byte[] data)
    {
        // The key sits under the comparison prefix that Dispose and the delete test remove.
        var key = $"acct/{_comparisonId}/left.pdf";
        await _facade.Save(new FileSaveParams { Key = key, SourceData = data }, "left.pdf");
        return new S3Location(Bucket, key);
    }

    private static async Task<WebApplication> Serve(byte[] data)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        // Port 0 lets the OS pick a free port; the chosen address is read back through app.Urls.
        builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, 0));
        var app = builder.Build();
        // Only /left.pdf is mapped, and it returns the given bytes as a PDF.
        app.MapGet("/left.pdf", () => Results.Bytes(data, "application/pdf"));
        await app.StartAsync();
        return app;
    }

    private static ComparisonFile UrlFile(WebApplication app)
        => new("left", ".pdf", app.Urls.First().Replace("127.0.0.1", "localhost") + "/left.pdf", null, null);

    [Fact]
    public async Task A_file_saved_to_s3_is_present_downloads_back_and_is_deleted_with_its_comparison()
    {
        // The limit is set to exactly data.Length, 100,000 bytes, and the download succeeds, so a
        // size equal to the limit is accepted.
        var data = new byte[100_000];
        Random.Shared.NextBytes(data);

        var location = await SaveToS3(data);

        // FileExists is asked about the comparison prefix, not the full key, and reports true once
        // the file is saved.
        Assert.True(_facade.FileExists($"acct/{_comparisonId}"));
        Assert.Equal(data, await _facade.TryDownload(new ComparisonFile("left", ".pdf", null, location, null), null, fileSizeLimit: data.Length));
        Assert.Equal(data, await _facade.Load(location.Key, CancellationToken.None));

        await _facade.DeleteComparisonFiles(new ComparisonDeleteParams("acct", _comparisonId));
        Assert.False(_facade.FileExists($"acct/{_comparisonId}"));
    }

    [Fact]
    public async Task An_s3_download_over_the_size_limit_fails_naming_the_bucket_and_key()
    {
        // 2000 bytes against a limit of 1000, so the facade's exception should wrap the
        // S3-specific one.
        var location = await SaveToS3(new byte[2000]);

        var error = await Assert.ThrowsAsync<FileSizeLimitExceededException>(() =>
            _facade.TryDownload(new ComparisonFile("left", ".pdf", null, location, null), null, fileSizeLimit: 1000));

        var cause = Assert.IsType<S3FileSizeLimitExceededException>(error.InnerException);
        // The inner exception names the bucket, the key and the limit that was exceeded.
        Assert.Equal((Bucket, location.Key, 1000L), (cause.S3BucketName, cause.S3Key, cause.FileSizeLimit));
    }

    [Fact]
    public async Task A_url_download_returns_the_served_file()
    {
        var data = new byte[50_000];
        Random.Shared.NextBytes(data);
        // await using stops and disposes the server when the test ends.
        await using var app = await Serve(data);

        Assert.Equal(data, await _facade.TryDownload(UrlFile(app), null, fileSizeLimit: data.Length));
    }

    [Fact]
    public async Task A_url_download_over_the_size_limit_is_cancelled()
    {
        // 1 << 20 is 1,048,576 bytes, far above the limit of 1000.
        await using var app = await Serve(new byte[1 << 20]);

        var error = await Assert.ThrowsAsync<FileSizeLimitExceededException>(() =>
            _facade.TryDownload(UrlFile(app), null, fileSizeLimit: 1000));

        // The error reports the served file's full size of 1,048,576, not the number of bytes read
        // before the limit was hit.
        Assert.Equal((1000L, 1L << 20), (error.FileSizeLimit, error.FileSize));
    }
}
