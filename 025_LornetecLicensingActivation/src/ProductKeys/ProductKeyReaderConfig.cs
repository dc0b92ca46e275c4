/*
 * The defaults give no activated key and an empty policy namespace.
 */
namespace Lornetec.Licensing.Activation.ProductKeys;

public class ProductKeyReaderConfig
{
    public Func<string?> GetActivatedProductKeyFunc { get; set; } = () => null;
    public string PolicyNamespace { get; set; } = string.Empty;
}
