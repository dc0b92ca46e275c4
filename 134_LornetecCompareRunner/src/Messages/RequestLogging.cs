/*
 * Logs an incoming request's context id, type name and formatted JSON at Info level.
 */
using System;
using Lornetec.CompareRunner.Messages;
using Lornetec.DesktopCommunicationUtils.Messages;
using log4net;

namespace Lornetec.CompareRunner.Messages
{
	internal static class RequestLogging
	{
		public static void LogIncomingRequest(ILog log, RequestBase request)
		{
			string? requestString = null!;

			// If formatting throws, the error is logged and the Info line is still written, just
			// without the JSON.
			try
			{
				requestString = RequestFormatter.FormatRequestForLog(request);
			}
			catch (Exception e)
			{
				log.Error(e);
			}

			log.Info($"({request.ContextId}) Received request {request.GetType().FullName}\n{requestString}");
		}
	}
}
