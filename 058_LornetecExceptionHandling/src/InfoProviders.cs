/*
 * Builds a machine identifier string, holds a license activation ID, and defines the exception
 * type that ExceptionsSender catches around its upload.
 */
using System;
using System.Globalization;
using System.IO;

namespace Lornetec.ExceptionHandling
{
    public static class IdentityProvider
    {
        public static string GetIdentifiersStatic(string productId)
        {
            const string seperator = "||";

            // The middle part is the ApplicationData folder's creation time in UTC ticks, written
            // with invariant culture so it reads the same under any locale.
            string[] parts = [
                    Environment.MachineName,
                    new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData))
                        .CreationTimeUtc.Ticks.ToString(CultureInfo.InvariantCulture),
                    productId,
                ];

            // Example: machine HOST and product P give HOST||ticks||P; an empty product leaves a
            // trailing separator.
            return string.Join(seperator, parts);
        }
    }

    public class LicenseInfo
    {
        public LicenseInfo(string activationId)
        {
            _activationId = activationId;
        }

        private readonly string _activationId;

        public string ActivationId
        {
            get { return _activationId; }
        }
    }

    [Serializable]
    public class LicenseValidationException : Exception
    {
        public LicenseValidationException(string message)
            : base(message)
        { }

        protected LicenseValidationException(System.Runtime.Serialization.SerializationInfo serializationInfo, System.Runtime.Serialization.StreamingContext streamingContext) : base(
            serializationInfo, streamingContext)
        { }
    }
}
