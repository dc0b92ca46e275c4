/*
 * Stores and reads string values by key in two SQLite tables: a general key-value table and a
 * settings table. Every public call first makes sure both tables exist, which happens once per
 * instance under a lock. It then opens a new connection to the provider's path, runs one
 * parameterized statement and disposes the connection. Writes insert a new key or overwrite an
 * existing key's value. Reads return the first matching value, or null when no row matches.
 */
using Microsoft.Data.Sqlite;

namespace Lornetec.LocalStorage;

public class SqliteDbFacade
{
	private readonly string _dbPath;

	/// <summary>
	/// Read and written only while holding the lock on _syncRoot.
	/// </summary>
	private bool _initialized;

	private readonly object _syncRoot;

	public SqliteDbFacade(IDbPathProvider dbPathProvider)
	{
		_dbPath = dbPathProvider.DbPath;
		_syncRoot = new object();
	}

	public void UpdateKeyValueStore(string key, string value)
	{
		EnsureInitialized();
		using SqliteConnection connection = OpenConnection();
		UpdateStore("LornetecKeyValueStore", key, value, connection);
	}

	public void UpdateSettingsStore(string key, string value)
	{
		EnsureInitialized();
		using SqliteConnection connection = OpenConnection();
		UpdateStore("LornetecSettingsStore", key, value, connection);
	}

	public string QueryKeyValueStore(string key)
	{
		return QueryStore("LornetecKeyValueStore", key);
	}

	public string QuerySettingsStore(string key)
	{
		return QueryStore("LornetecSettingsStore", key);
	}

	private string QueryStore(string tableName, string key)
	{
		EnsureInitialized();
		using SqliteConnection connection = OpenConnection();
		// The table name is concatenated because SQL parameters cannot name tables. Only the two
		// fixed table names reach here.
		string commandText = "SELECT value FROM " + tableName + " WHERE key = @param_key";
		using SqliteCommand sqliteCommand = new SqliteCommand(commandText, connection)
		{
			CommandText = commandText
		};
		sqliteCommand.Parameters.AddWithValue("@param_key", key);
		using SqliteDataReader sqliteDataReader = sqliteCommand.ExecuteReader();
		// The key is the primary key, so at most one row matches, and the loop returns on the
		// first.
		while (sqliteDataReader.Read())
		{
			return (string)sqliteDataReader.GetValue(0);
		}
		return null;
	}

	private static void UpdateStore(string tableName, string key, string value, SqliteConnection connection)
	{
		string commandText = BuildUpsertCommandText(tableName);
		using SqliteCommand sqliteCommand = new SqliteCommand(commandText, connection)
		{
			CommandText = commandText
		};
		sqliteCommand.Parameters.AddWithValue("@param_key", key);
		sqliteCommand.Parameters.AddWithValue("@param_value", value);
		sqliteCommand.ExecuteNonQuery();
	}

	private static string BuildUpsertCommandText(string tableName)
	{
		// The conflict target depends on key being the primary key. Writing "a"="1" and then
		// "a"="2" leaves one row holding "2".
		return "INSERT INTO " + tableName + "(key, value) VALUES(@param_key, @param_value)\r\nON CONFLICT(key) DO UPDATE\r\nSET value=@param_value WHERE key=@param_key;";
	}

	private SqliteConnection OpenConnection()
	{
		// The caller owns and disposes the returned open connection.
		SqliteConnection sqliteConnection = new SqliteConnection("Data Source=" + _dbPath);
		sqliteConnection.Open();
		return sqliteConnection;
	}

	private void EnsureInitialized()
	{
		lock (_syncRoot)
		{
			if (!_initialized)
			{
				using (SqliteConnection connection = OpenConnection())
				{
					CreateTables(connection);
				}
				// Set only after table creation succeeds, so a thrown exception lets the next call
				// try again.
				_initialized = true;
			}
		}
	}

	/// <summary>
	/// IF NOT EXISTS keeps this harmless when the database file already holds both tables.
	/// </summary>
	private static void CreateTables(SqliteConnection connection)
	{
		using SqliteCommand sqliteCommand = new SqliteCommand("CREATE TABLE IF NOT EXISTS LornetecKeyValueStore (key varchar(30) primary key, value varchar(100)); CREATE TABLE IF NOT EXISTS LornetecSettingsStore (key varchar(30) primary key, value varchar(10000000));", connection);
		sqliteCommand.ExecuteNonQuery();
	}
}
