/*
 * Tests ConfigLoader, which runs its loader steps in order, merges each JSON file into one tree,
 * and then answers lookups by section and key. Later files replace individual keys from earlier
 * ones and leave the other keys in place. The constructor compares an expected version with the
 * merged "version" value. The ServerSection subclass shows how a ConfigSection reads keys under
 * its label with a default.
 */
using System;
using System.IO;
using Lornetec.Config;
using Xunit;

namespace Lornetec.Common.Tests;

public class ConfigLoaderTests : IDisposable
{
    private sealed class ServerSection : ConfigSection
    {
        protected override string Label => "server";

        public string Host(ConfigLoader loader) => Get(loader, "host", "localhost");
    }

    private readonly string _dir = Path.Combine(Path.GetTempPath(), "lornetec-config-" + Guid.NewGuid().ToString("N"));

    public ConfigLoaderTests() => Directory.CreateDirectory(_dir);

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    private string Write(string name, string json)
    {
        var path = Path.Combine(_dir, name);
        File.WriteAllText(path, json);
        return path;
    }

    [Fact]
    public void LaterFilesOverrideEarlierOnes_AndMissingKeysGiveTheDefault()
    {
        var baseFile = Write("app.appsettings.json", "{\"version\":3,\"server\":{\"host\":\"a\",\"port\":\"1\"}}");
        var overFile = Write("app.appsettings.1.json", "{\"server\":{\"host\":\"b\"}}");

        var loader = new ConfigLoader(new IConfigLoaderStep[]
        {
            new LoadLocalJsonFileStep(baseFile, true),
            new LoadLocalJsonFileStep(overFile, true),
            new LoadLocalJsonFileStep(Path.Combine(_dir, "absent.json"), false),
        }, 3);

        // The second file replaces only host, so port still comes from the base file: host "b",
        // port "1".
        Assert.Equal("b", loader.Get("server", "host"));
        Assert.Equal("1", loader.Get("server", "port"));
        Assert.Equal("d", loader.Get("server", "missing", "d"));
        // Top-level keys are read with GetByKey, and the number 3 comes back as the string "3".
        Assert.Equal("3", loader.GetByKey("version"));
        // The server section holds host and port, 2 keys, and an unknown section gives an empty
        // result rather than null.
        Assert.Equal(2, loader.GetSection("server").Count);
        Assert.Empty(loader.GetSection("nothing"));
    }

    [Fact]
    public void VersionMismatch_Throws_ButNoConfigAtAllSkipsTheCheck()
    {
        var file = Write("app.appsettings.json", "{\"version\":2}");

        // A file version of 2 against an expected 3 makes the constructor throw.
        Assert.Throws<InvalidOperationException>(() =>
            new ConfigLoader(new IConfigLoaderStep[] { new LoadLocalJsonFileStep(file) }, 3));

        // With no steps there is no version value, so the check is skipped and every lookup gives
        // null.
        var empty = new ConfigLoader(Array.Empty<IConfigLoaderStep>(), 3);
        Assert.Null(empty.Get("any", "key"));
    }

    [Fact]
    public void MissingRequiredFileThrows_AndOptionalOneIsSkipped()
    {
        var target = new Newtonsoft.Json.Linq.JObject();
        var missing = Path.Combine(_dir, "missing.json");

        // The boolean decides how a missing file is handled: false throws, and true returns the
        // same target object.
        Assert.Throws<InvalidOperationException>(() => JsonStepsRunner.MergeFileToJObject(target, missing, false));
        Assert.Same(target, JsonStepsRunner.MergeFileToJObject(target, missing, true));
    }

    [Fact]
    public void Section_EmptyValueFallsBackToTheDefault()
    {
        // An empty string counts as unset for a section getter, so Host returns its default.
        var file = Write("app.appsettings.json", "{\"server\":{\"host\":\"\"}}");
        var loader = new ConfigLoader(new IConfigLoaderStep[] { new LoadLocalJsonFileStep(file) });

        Assert.Equal("localhost", new ServerSection().Host(loader));
    }

    [Fact]
    public void EnvVarName_MustNotBeBlank()
    {
        // A name made only of whitespace is rejected.
        Assert.Throws<ArgumentException>(() => ConfigEnvVar.Setup("  "));
    }
}
