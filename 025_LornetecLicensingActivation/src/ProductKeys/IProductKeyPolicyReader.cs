/*
 * Contract for reading policy-supplied product keys, scoped by a product namespace string.
 */
using System.Collections.Generic;

namespace Lornetec.Licensing.Activation.ProductKeys;

public interface IProductKeyPolicyReader
{
    IEnumerable<ProductKey> ReadPolicyKeys(string productNamespace);
}
