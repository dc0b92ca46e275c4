/*
 * Internal enum naming the two sides of a connection: server or client.
 */
namespace Lornetec.CompareRunner;

internal enum ConnectionRole
{
    Server = 0,
    Client = 1,
}
