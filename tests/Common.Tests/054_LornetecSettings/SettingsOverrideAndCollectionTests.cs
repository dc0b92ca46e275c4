/*
 * Tests the process-wide override-file provider and the versioned collection format.
 * SettingsOverrideProvider is static: Load fills it once, a second Load throws, and ResetForTests
 * in each finally block clears it so the next test can load again. CollectionContent.Parse reads a
 * JSON envelope holding a version and named lists, upgrades old items through the format's
 * migrations, and checks each item. ToEnvelope writes the result back out.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Lornetec.Settings;
using Lornetec.Settings.Collections;
using Xunit;

namespace Lornetec.Common.Tests;

public class SettingsOverrideAndCollectionTests
{
    /// <summary>
    /// The format is at version 2 with one list, "profiles". The migration from version 1 fills in
    /// a missing name, and CheckItem rejects any item that still has none.
    /// </summary>
    private static readonly CollectionFormat Format = new()
    {
        Version = 2,
        Lists = ["profiles"],
        Migrations = [new CollectionMigration(1, (_, item) => { item["name"] ??= "migrated"; return item; })],
        CheckItem = (_, item) => item["name"] is null ? "no name" : null,
    };

    [Fact]
    public void OverrideFile_CoercesAcrossVersions_AndMatchesKeysIgnoringCase()
    {
        var file = Path.Combine(Path.GetTempPath(), "lornetec-override-" + Guid.NewGuid().ToString("N") + ".json");
        // Flag and Count are stored as strings, and Big is a number too large for any integer
        // type, to show that the typed getters convert them. Bad is an array that no getter
        // accepts.
        File.WriteAllText(file,
            "{\"Tests\\\\Override\":{\"Flag\":\"true\",\"Count\":\"12\",\"Big\":123456789012345678901234567890,\"Bad\":[1]}," +
            "\"Enforced\":[\"Tests\\\\Override\\\\Flag\",\"nokey\"],\"LicenseProductName\":\"Compare\"}");
        try
        {
            SettingsOverrideProvider.Load(file);

            // Lookups ignore case, so a lower-case namespace and an upper-case key still find
            // Flag.
            Assert.True(SettingsOverrideProvider.TryGetBool("tests\\override", "FLAG", out var flag) && flag);
            Assert.True(SettingsOverrideProvider.TryGetInt("Tests\\Override", "Count", out var count));
            Assert.Equal(12, count);
            // The oversized number is returned as its exact digit string.
            Assert.True(SettingsOverrideProvider.TryGetString("Tests\\Override", "Big", out var big));
            Assert.Equal("123456789012345678901234567890", big);
            Assert.False(SettingsOverrideProvider.TryGetString("Tests\\Override", "Bad", out _));
            Assert.True(SettingsOverrideProvider.IsEnforced("Tests\\Override", "Flag"));
            // Loading a second time without a reset is refused.
            Assert.Throws<InvalidOperationException>(() => SettingsOverrideProvider.Load(file));
        }
        finally
        {
            SettingsOverrideProvider.ResetForTests();
            File.Delete(file);
        }
    }

    [Fact]
    public void OverrideFile_KeepsAStringWrittenAsATimestamp()
    {
        var file = Path.Combine(Path.GetTempPath(), "lornetec-override-" + Guid.NewGuid().ToString("N") + ".json");
        // The value has timestamp form, but TryGetString must return exactly the text in the file,
        // not a reformatted date.
        File.WriteAllText(file, "{\"Tests\\\\Override\":{\"Since\":\"2024-01-02T03:04:05Z\"}}");
        try
        {
            SettingsOverrideProvider.Load(file);

            Assert.True(SettingsOverrideProvider.TryGetString("Tests\\Override", "Since", out var since));
            Assert.Equal("2024-01-02T03:04:05Z", since);
        }
        finally
        {
            SettingsOverrideProvider.ResetForTests();
            File.Delete(file);
        }
    }

    [Fact]
    public void Collection_BlankIsReadable_NewerIsNotEditable_AndGarbageIsUnreadable()
    {
        // Empty text is a readable empty collection. A version above 2 is Newer. A top-level
        // array, or an envelope with no version, is Unreadable.
        Assert.Equal(CollectionState.Readable, CollectionContent.Parse(Format, "").State);
        Assert.Equal(CollectionState.Newer, CollectionContent.Parse(Format, "{\"version\":3,\"profiles\":[]}").State);
        Assert.Equal(CollectionState.Unreadable, CollectionContent.Parse(Format, "[1,2]").State);
        Assert.Equal(CollectionState.Unreadable, CollectionContent.Parse(Format, "{\"profiles\":[]}").State);
    }

    [Fact]
    public void Collection_MigratesOldItems_KeepsBadItemsAndExtras_OnTheWayBackOut()
    {
        var read = CollectionContent.Parse(Format,
            "{\"version\":1,\"owner\":\"me\",\"profiles\":[{\"id\":\"a\"},{\"name\":\"no id\"},7]}");

        Assert.Equal(CollectionState.Readable, read.State);
        // Only one item comes out valid, the first, which gets its name from the migration. The
        // other two, including the bare number 7, are kept as error items.
        var item = Assert.Single(read.Collection.Items["profiles"]);
        Assert.Equal("migrated", (string)item["name"]!);
        Assert.Equal(2, read.Collection.ErrorItems.Count);

        // ToEnvelope writes the current version 2, keeps the unknown "owner" field, and puts the
        // error items back into the list, giving 3 entries.
        var envelope = read.Collection.ToEnvelope();
        Assert.Equal(2, (int)envelope["version"]!);
        Assert.Equal("me", (string)envelope["owner"]!);
        Assert.Equal(3, envelope["profiles"]!.AsArray().Count);
    }
}
