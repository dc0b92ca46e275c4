using System.Collections.Generic;
using Lornetec.Bind.Text;

namespace Lornetec.Bind.Engine.Redaction
{
    /// <summary>
    /// A built verification request together with the EXACT serialised bytes,
    /// their hash and the page chunks it covers.
    /// </summary>
    internal sealed record VerificationRequest(
        VerifyRequest Request,
        byte[] Json,
        string Hash,
        IReadOnlyList<PageRange> Chunks);
}
