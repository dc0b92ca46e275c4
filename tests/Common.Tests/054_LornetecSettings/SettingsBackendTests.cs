/*
 * Exercises the settings layer, where a SettingsNamespace reads and writes keys through a backend.
 * The JSON-file backend keeps the user tier in a file and takes its policy tiers from a second
 * backend passed to its constructor. Each test method gets a new class instance, so the
 * constructor gives it a fresh temporary directory and Dispose removes it, and no two tests share
 * a settings.json. The in-memory backend supplies policy tiers here and is also tested on its own
 * for tier order, type mismatch and sharing of the user tier.
 */
using System;
using System.IO;
using System.Text.Json.Nodes;
using Lornetec.Settings;
using Xunit;

namespace Lornetec.Common.Tests;

public class SettingsBackendTests : IDisposable
{
    /// <summary>
    /// Enum settings are written to JSON by member name, so renaming a member changes what the enum
    /// test expects to find in the file.
    /// </summary>
    private enum Speed { Slow, Fast }

    /// <summary>
    /// The GUID suffix gives each test instance its own directory.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "lornetec-settings-" + Guid.NewGuid().ToString("N"));
    private string FilePath => Path.Combine(_dir, "settings.json");

    public SettingsBackendTests() => Directory.CreateDirectory(_dir);

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    [Fact]
    public void Factory_OffWindows_PicksJsonFileBackend_AndUnsetKeysReadTheirDefault()
    {
        // On Windows the factory picks a different backend, so the test returns early there and
        // passes without checking anything.
        if (OperatingSystem.IsWindows())
            return;

        Assert.IsType<JsonFileUserTierBackend>(SettingsBackendFactory.Current);

        // Read-only use of the factory's backend: nothing is written to the user's settings file.
        var ns = new SettingsNamespace("Tests\\Factory");
        // A random key name means no saved value can match it, so the default 7 must come back.
        var setting = ns.LoadInt("Unset-" + Guid.NewGuid().ToString("N"), 7);
        Assert.Equal(7, setting.Value);
        Assert.True(setting.IsUserEditable);
    }

    [Fact]
    public void JsonFile_WritesAreSavedAsNamespaceKeyTree_AndReadBackByANewInstance()
    {
        // The in-memory backend supplies the policy tiers, and because it is empty only the file
        // decides the values.
        var ns = new SettingsNamespace("Compare", new JsonFileUserTierBackend(FilePath, new InMemorySettingsBackend()));
        ns.Bool("SendStatistics", true).Value = false;
        ns.LoadInt("Port", 80).Value = 8080;
        ns.LoadString("Author", "").Value = "Ann";

        // The file nests each key under its namespace, e.g.
        // {"Compare":{"SendStatistics":false,"Port":8080,...}}.
        var root = JsonNode.Parse(File.ReadAllText(FilePath))!;
        Assert.False((bool)root["Compare"]!["SendStatistics"]!);
        Assert.Equal(8080, (int)root["Compare"]!["Port"]!);

        // A new backend over the same path proves the values come from the file and not from state
        // held by the first instance.
        var again = new SettingsNamespace("Compare", new JsonFileUserTierBackend(FilePath, new InMemorySettingsBackend()));
        Assert.False(again.Bool("SendStatistics", true).Value);
        Assert.Equal(8080, again.LoadInt("Port", 80).Value);
        Assert.Equal("Ann", again.LoadString("Author", "").Value);
        Assert.True(again.LoadString("Author", "").HasExplicitValue);
        // A key that is not in the file still reads its default.
        Assert.Equal("x", again.LoadString("Missing", "x").Value);
    }

    [Fact]
    public void JsonFile_PolicyFromPlatformWins_MakesSettingReadOnly_AndWriteIsSuppressed()
    {
        // The file holds false for the key, while machine policy holds true.
        File.WriteAllText(FilePath, "{\"Ns\":{\"Flag\":false}}");
        var platform = new InMemorySettingsBackend();
        platform.Set(SettingTier.MachinePolicy, "Ns", "Flag", true);
        var ns = new SettingsNamespace("Ns", new JsonFileUserTierBackend(FilePath, platform));

        // TierScope.Standard lets policy tiers take part, so the policy value wins and the setting
        // is read-only.
        var flag = ns.Bool("Flag", false, TierScope.Standard);
        Assert.True(flag.Value);
        Assert.True(flag.IsReadOnly);

        // Assigning to a read-only setting is silently ignored: the value stays true and the file
        // keeps its original false.
        flag.Value = false;
        Assert.True(flag.Value);
        Assert.Contains("false", File.ReadAllText(FilePath));
    }

    [Fact]
    public void JsonFile_UserOnlyScope_IgnoresPolicy_AndReadsTheFile()
    {
        File.WriteAllText(FilePath, "{\"Ns\":{\"Flag\":false}}");
        var platform = new InMemorySettingsBackend();
        platform.Set(SettingTier.UserPolicy, "Ns", "Flag", true);
        // Bool is called here without a scope, and that default reads the file's false while
        // ignoring the user-policy true.
        var flag = new SettingsNamespace("Ns", new JsonFileUserTierBackend(FilePath, platform)).Bool("Flag", true);

        Assert.False(flag.Value);
        Assert.False(flag.IsReadOnly);
    }

    [Fact]
    public void JsonFile_UnreadableFile_StartsEmpty_AndIsKeptAsideOnFirstWrite()
    {
        // Malformed JSON is not an error when the backend loads; reads fall back to their
        // defaults.
        File.WriteAllText(FilePath, "{ not json");
        var ns = new SettingsNamespace("Ns", new JsonFileUserTierBackend(FilePath, new InMemorySettingsBackend()));

        var count = ns.LoadInt("Count", 3);
        Assert.Equal(3, count.Value);

        // The first write moves the unreadable text to a sibling file with an .unreadable suffix
        // and then writes fresh JSON, so the original content is kept.
        count.Value = 4;
        Assert.Equal("{ not json", File.ReadAllText(FilePath + ".unreadable"));
        Assert.Equal(4, (int)JsonNode.Parse(File.ReadAllText(FilePath))!["Ns"]!["Count"]!);
    }

    [Fact]
    public void EnumSetting_IsStoredByName_AndAnUnknownNameReadsAsDefault()
    {
        var ns = new SettingsNamespace("Ns", new JsonFileUserTierBackend(FilePath, new InMemorySettingsBackend()));
        ns.Enum("Speed", Speed.Slow).Value = Speed.Fast;
        Assert.Equal("Fast", (string)JsonNode.Parse(File.ReadAllText(FilePath))!["Ns"]!["Speed"]!);

        // "Warp" names no Speed member, so the read returns the default Slow instead of throwing.
        File.WriteAllText(FilePath, "{\"Ns\":{\"Speed\":\"Warp\"}}");
        var again = new SettingsNamespace("Ns", new JsonFileUserTierBackend(FilePath, new InMemorySettingsBackend()));
        Assert.Equal(Speed.Slow, again.Enum("Speed", Speed.Slow).Value);
    }

    [Fact]
    public void InMemory_PolicyOrderAndWrongTypedValuesFallThrough()
    {
        var backend = new InMemorySettingsBackend();
        // The same key in three tiers: user holds 1, machine policy holds 2, and user policy holds
        // a string.
        backend.Set(SettingTier.User, "Ns", "Level", 1);
        backend.Set(SettingTier.MachinePolicy, "Ns", "Level", 2);
        backend.Set(SettingTier.UserPolicy, "Ns", "Level", "not an int");

        // User policy holds a string, so the int read falls to machine policy.
        Assert.Equal(2, backend.Namespace("Ns").LoadInt("Level", 0, TierScope.Standard).Value);
        // UserPolicyOnly skips machine policy and reaches the user's value.
        Assert.Equal(1, backend.Namespace("Ns").LoadInt("Level", 0, TierScope.UserPolicyOnly).Value);
    }

    [Fact]
    public void InMemory_PersistOnInitStringInAScopeTheUserCannotWrite_ReadsItsDefault()
    {
        // The user cannot write in the AdminManaged scope, so persistOnInit stores nothing there
        // and the read still gives "dflt".
        var setting = new InMemorySettingsBackend().Namespace("Ns").LoadString("Name", "dflt", TierScope.AdminManaged, persistOnInit: true);

        Assert.Equal("dflt", setting.Value);
    }

    [Fact]
    public void InMemory_SharingUserTier_SharesUserValuesButNotPolicies()
    {
        var first = new InMemorySettingsBackend();
        // The second backend shares the first one's user-tier values but has its own empty policy
        // tiers.
        var second = first.SharingUserTier();
        first.Namespace("Ns").LoadString("Name", "").Value = "shared";
        first.Set(SettingTier.MachinePolicy, "Ns", "Locked", true);

        Assert.Equal("shared", second.Namespace("Ns").LoadString("Name", "").Value);
        // The machine-policy true set on the first backend is not visible here, so the default
        // false is read.
        Assert.False(second.Namespace("Ns").Bool("Locked", false, TierScope.Standard).Value);
    }
}
