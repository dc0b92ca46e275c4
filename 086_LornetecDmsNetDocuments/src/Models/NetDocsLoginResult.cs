/*
 * Immutable copy of a COM login result's user name, access token and expiry. A null COM result
 * gives null.
 */
using System;
using NetDocuments.Client.COM.Interfaces;

namespace Lornetec.Dms.NetDocuments.Models
{
    public class NetDocsLoginResult
    {
        public string UserName { get; }
        public string AccessToken { get; }
        public DateTime ExpirationDate { get; }

		public static NetDocsLoginResult FromCom(ILoginResult loginResult)
		{
			if (loginResult == null)
				return null;

			return new NetDocsLoginResult(
				loginResult.UserName,
				loginResult.AccessToken,
				loginResult.ExpirationDate);
		}

		/// <summary>
		/// Private constructor, so instances come only from FromCom.
		/// </summary>
		NetDocsLoginResult(string userName,
			string accessToken,
			DateTime expirationDate)
		{
			UserName = userName;
			AccessToken = accessToken;
			ExpirationDate = expirationDate;
		}
    }
}
