/*
 * Immutable pairing of a product key string with a licensing policy type; both values are set once
 * in the constructor and only read afterwards.
 */
using Lornetec.CompareTool.Licensing;

namespace Lornetec.CompareTool.Activation;

public class ProductKeyPair
{
    private readonly string _productKey;
    private readonly PolicyType _policyType;

    public ProductKeyPair(PolicyType policyType, string productKey)
    {
        _productKey = productKey;
        _policyType = policyType;
    }

    public string ProductKey => _productKey;
	public PolicyType PolicyType => _policyType;
}
