using System;

namespace Lornetec.AMQP.Internal
{
    internal static class UriAmqpExtensions
    {
        /// <summary>
        /// Returns User Info part of the Uri but with redacted Password if it was provided.
        /// </summary>
        public static string SanitizedUri(this Uri uri)
        {
            // A colon in the user info means a password is present; only then is it replaced with
            // asterisks, leaving the user name visible.
            return uri.UserInfo.Contains(":") ? new UriBuilder(uri) { Password = "***" }.ToString() : uri.ToString();
        }
    }
}
