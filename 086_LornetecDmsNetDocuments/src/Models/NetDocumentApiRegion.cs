/*
 * Immutable region description holding a code, an application URL and an API URL; Location is
 * looked up from the code on each access.
 */
using Lornetec.Dms.NetDocuments.Api;

namespace Lornetec.Dms.NetDocuments.Models
{
	public class NetDocumentApiRegion
	{
		readonly NetDocumentApiRegionCode code;
		readonly string applicationUrl;
		readonly string apiUrl;
		public NetDocumentApiRegion(NetDocumentApiRegionCode code, string applicationUrl, string apiUrl)
		{
			this.code = code;
			this.applicationUrl = applicationUrl;
			this.apiUrl = apiUrl;
		}

		public string Location => NetDocumentApiRegionProvider.ToLocation(Code);
		public NetDocumentApiRegionCode Code => code;
		public string ApplicationUrl => applicationUrl;
		public string ApiUrl => apiUrl;
	}
}
