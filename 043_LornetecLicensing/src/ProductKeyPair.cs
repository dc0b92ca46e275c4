/*
 * Immutable pairing of a product key with the PolicyType that sets how strictly its activation is
 * enforced.
 */
namespace Lornetec.Licensing
{
	public class ProductKeyPair
	{
		private readonly string productKey;
		private readonly PolicyType policyType;

		public ProductKeyPair(PolicyType policyType, string productKey)
		{
			this.productKey = productKey;
			this.policyType = policyType;
		}

		public string ProductKey => productKey;

		public PolicyType PolicyType => policyType;
	}
}
