/*
 * Contract for enumerating product keys, with no argument to scope the lookup.
 */
using System.Collections.Generic;

namespace Lornetec.Licensing.Activation.ProductKeys;

public interface IProductKeyReader
{
    IEnumerable<ProductKey> GetProductKeys();
}
