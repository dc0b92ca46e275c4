using System;

namespace Lornetec.Utilities.NetStandard
{
    public static class GuidExtensions
    {
        /// <summary>
        /// A random identifier of <paramref name="length"/> lower-case hex characters taken from a new
        /// GUID (at most 32), e.g. for unique folder and file names.
        /// </summary>
        public static string Identifier(int length = 32)
        {
            return Guid.NewGuid().ToString("N").Substring(0, length);
        }
    }
}
