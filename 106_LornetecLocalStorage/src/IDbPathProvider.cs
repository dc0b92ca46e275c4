/*
 * Supplies the database file path that the SQLite storage code opens.
 */
namespace Lornetec.LocalStorage;

public interface IDbPathProvider
{
	string DbPath { get; }
}
