/*
 * Renders a request as pretty JSON for logging and, when the text mentions "Password", removes
 * every property with exactly that name at any depth.
 */
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.CompareRunner.Messages
{
	class RequestFormatter
	{
		public static string FormatRequestForLog(RequestBase requestObj)
		{
            var jsonRequest = requestObj.ToPrettyJson();

            if (jsonRequest?.Contains("Password") == true)
				jsonRequest = HideJsonPassword(jsonRequest!);
			return jsonRequest;
		}
		
		
		private static string HideJsonPassword(string jsonRequest)
		{
			var request = JObject.Parse(jsonRequest);
			// ToList snapshots the matches first, because removing properties while walking
			// Descendants would change the sequence being enumerated.
			foreach (var property in request.Descendants().OfType<JProperty>().Where(p => p.Name == "Password").ToList())
				property.Remove();
			return request.ToString(Formatting.Indented);
		}
	}
}
