/*
 * Declares reading policy-supplied product keys for a given product namespace.
 */
using System.Collections.Generic;

namespace Lornetec.Licensing.Desktop
{
    public interface IProductKeyPolicyReader
    {
        IEnumerable<ProductKeyPair> ReadPolicyKeys(string productNamespace);
    }
}
