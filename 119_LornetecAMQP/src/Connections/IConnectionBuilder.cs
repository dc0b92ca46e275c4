/*
 * Declares one operation: producing a Connection from a URI.
 */
using System;

namespace Lornetec.AMQP.Connections
{
	public interface IConnectionBuilder
	{
		Connection FromUri(Uri uri);
	}
}
