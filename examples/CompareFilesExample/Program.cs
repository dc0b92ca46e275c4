// The caller's part of 136's file access: build FileAccessFacade as S3Module and the settings do,
// save one file to S3 under a comparison, check it is there, download it back (from S3, and from a
// URL on localhost), then delete the comparison's files.
//   dotnet run --project examples/CompareFilesExample -- some.pdf
// The settings (CompareFilesExample.appsettings.1.json beside the program) name the bucket and leave
// the AWS keys out, so AmazonS3ClientFactory leaves credentials, region and endpoint to the SDK's
// environment (AWS_ACCESS_KEY_ID, AWS_SECRET_ACCESS_KEY, AWS_REGION, AWS_ENDPOINT_URL_S3).
using System.Net;
using Lornetec.CompareMessaging.FileAccessUtils;
using Lornetec.CompareMessaging.FileAccessUtils.S3;
using Lornetec.CompareMessaging.Messages;
using Lornetec.Config;
using Lornetec.Ioc;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

if (args.Length != 1)
{
    Console.Error.WriteLine("usage: CompareFilesExample <file>");
    return 2;
}

// Warnings and errors of the library go to the console.
log4net.Config.BasicConfigurator.Configure(log4net.LogManager.GetRepository(typeof(Program).Assembly));
((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository(typeof(Program).Assembly)).Root.Level = log4net.Core.Level.Warn;

using var container = new IocContainer();
container.Load(new ConfigLoaderModule(), new S3Module());
container.RegisterSingleton<StorageConfig>();
container.RegisterSingleton<LocalPathsResolver>();
container.RegisterSingleton<LocalFilesAccess>();
container.RegisterSingleton<IUrlFileDownloader, UrlFileDownloader>();
container.RegisterSingleton<FileAccessFacade>();
container.Start();

var facade = container.Get<FileAccessFacade>();
var bucket = container.Get<StorageConfig>().awsDiffBucketName;
var path = Path.GetFullPath(args[0]);
var name = Path.GetFileName(path);
var original = await System.IO.File.ReadAllBytesAsync(path);

var account = "example";
var comparisonId = Guid.NewGuid().ToString("N");
var comparisonKey = container.Get<ResultsKeyResolver>().KeyForComparison(account, comparisonId);
var key = comparisonKey + "/" + name;

await facade.Save(new FileSaveParams { Key = key, SourceFilePath = path }, name);
Console.WriteLine($"saved: s3://{bucket}/{key} ({original.Length} bytes)");
Console.WriteLine($"present under {comparisonKey}: {facade.FileExists(comparisonKey)}");

var fromS3 = await facade.TryDownload(
    new ComparisonFile(Path.GetFileNameWithoutExtension(name), Path.GetExtension(name), null, new S3Location(bucket, key), null),
    localRootDirectory: null);
Console.WriteLine($"downloaded from S3: {fromS3.Length} bytes, same as the file: {fromS3.AsSpan().SequenceEqual(original)}");

// The same file served on localhost, as a comparison file given by URL.
var builder = WebApplication.CreateSlimBuilder();
builder.Logging.ClearProviders();
builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, 0));
await using (var web = builder.Build())
{
    web.MapGet("/" + Uri.EscapeDataString(name), () => Results.Bytes(original, "application/octet-stream"));
    await web.StartAsync();
    var url = web.Urls.First().Replace("127.0.0.1", "localhost") + "/" + Uri.EscapeDataString(name);
    var fromUrl = await facade.TryDownload(
        new ComparisonFile(Path.GetFileNameWithoutExtension(name), Path.GetExtension(name), url, null, null),
        localRootDirectory: null);
    Console.WriteLine($"downloaded from {url}: {fromUrl.Length} bytes, same as the file: {fromUrl.AsSpan().SequenceEqual(original)}");
    await web.StopAsync();
}

await facade.DeleteComparisonFiles(new ComparisonDeleteParams(account, comparisonId));
Console.WriteLine($"deleted; present under {comparisonKey}: {facade.FileExists(comparisonKey)}");
return 0;
