/*
 * Checks SqliteDbFacade over a real database file in the temp folder, whose path comes from
 * IDbPathProvider. It has two stores, key-value and settings. The tests check round trips,
 * overwriting a key, that the stores stay separate, null for a missing key, and keys passed as
 * parameters.
 */
using System;
using System.IO;
using Lornetec.LocalStorage;
using Microsoft.Data.Sqlite;
using Xunit;

namespace Lornetec.Common.Tests;

public class SqliteDbFacadeTests : IDisposable
{
    private sealed class TempDbPath : IDbPathProvider
    {
        public string DbPath { get; } = Path.Combine(Path.GetTempPath(), "lornetec-localstorage-" + Guid.NewGuid().ToString("N") + ".db");
    }

    private readonly TempDbPath _path = new TempDbPath();

    public void Dispose()
    {
        // Pooled connections can keep the file open, so the pools are cleared before the file is
        // deleted.
        SqliteConnection.ClearAllPools();
        File.Delete(_path.DbPath);
    }

    [Fact]
    public void KeyValueStore_RoundTripsAndUpsertsInPlace()
    {
        var facade = new SqliteDbFacade(_path);

        facade.UpdateKeyValueStore("installId", "abc");
        Assert.Equal("abc", facade.QueryKeyValueStore("installId"));

        // Writing the same key again replaces the value; a second instance over the same file reads it.
        facade.UpdateKeyValueStore("installId", "def");
        // A second facade reads the new value, so the write reached the file and replaced the row
        // instead of adding another.
        Assert.Equal("def", new SqliteDbFacade(_path).QueryKeyValueStore("installId"));
    }

    [Fact]
    public void Stores_AreSeparateAndMissingKeysReturnNull()
    {
        var facade = new SqliteDbFacade(_path);

        facade.UpdateSettingsStore("theme", "dark");

        Assert.Equal("dark", facade.QuerySettingsStore("theme"));
        // A write to the settings store is not visible through the key-value store under the same
        // key.
        Assert.Null(facade.QueryKeyValueStore("theme"));
        Assert.Null(facade.QuerySettingsStore("absent"));
    }

    [Fact]
    public void Keys_AreBoundAsParametersNotSql()
    {
        var facade = new SqliteDbFacade(_path);
        // The quotes in this key would turn a lookup into an always-true condition if the key were
        // pasted into the SQL text.
        const string trickyKey = "x' OR '1'='1";

        facade.UpdateSettingsStore("real", "1");
        facade.UpdateSettingsStore(trickyKey, "quoted");

        Assert.Equal("quoted", facade.QuerySettingsStore(trickyKey));
        // A near-identical key that was never written returns null instead of matching the stored
        // rows.
        Assert.Null(facade.QuerySettingsStore("y' OR '1'='1"));
    }
}
