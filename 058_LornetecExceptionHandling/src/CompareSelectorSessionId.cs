/*
 * Wraps a session ID string; Create builds one from the "slctr-" prefix plus
 * GuidExtensions.Identifier(8).
 */
using Lornetec.Utilities.NetStandard;

namespace Lornetec.ExceptionHandling
{
    public record CompareSelectorSessionId(string Value)
    {
        public static CompareSelectorSessionId Create()
        {
            return new CompareSelectorSessionId("slctr-" + GuidExtensions.Identifier(8));
        }
    }
}
