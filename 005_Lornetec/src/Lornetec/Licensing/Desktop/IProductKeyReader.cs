/*
 * Declares retrieval of all applicable product keys, each paired with its policy type.
 */
using System.Collections.Generic;

namespace Lornetec.Licensing.Desktop
{
	public interface IProductKeyReader
	{
		IEnumerable<ProductKeyPair> GetProductKeys();
	}
}
