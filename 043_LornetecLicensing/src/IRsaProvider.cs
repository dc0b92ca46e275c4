/*
 * Supplies the RSA key used to check activation signatures with PSS padding.
 */
using System.Security.Cryptography;

namespace Lornetec.Licensing
{
	public interface IRsaProvider 
	{
		RSA GetPssSignerV2();
	}
}
