using System;
using RabbitMQ.Client;

namespace Lornetec.AMQP.Connections
{
	/// <summary>
	/// An interface for a component responsible for building the RabbitMQ connection
	/// </summary>
	public interface IRabbitConnectionFactory
	{
		/// <summary>
		/// Builds a RabbitMQ connection
		/// </summary>
		IConnection Build(Uri uri);
	}
}
