/*
 * Collects product keys from two sources in a fixed order: first the key the application reports
 * as activated, tagged Manual, then whatever the policy reader returns for the configured
 * namespace. Each source is guarded on its own. A failure in one is logged and reported silently,
 * and the keys from the other source stay in the list. The result may be empty but is never null.
 */
using Lornetec.ExceptionHandling;
using Lornetec.Licensing.Activation.Activator;
using Lornetec.Licensing.Activation.ProductKeys;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;

namespace Lornetec.Licensing.Activation.ProductKeys;

public class ProductKeyReader : IProductKeyReader
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(ProductKeyReader));

    private readonly ProductKeyReaderConfig _config;
    private readonly IProductKeyPolicyReader _policyReader;

    public ProductKeyReader(ProductKeyReaderConfig config, IProductKeyPolicyReader? policyReader = null)
    {
        _config = config ?? throw new ArgumentNullException(nameof(config));
        // With no reader passed in, the platform reader is used, so construction throws
        // PlatformNotSupportedException outside Windows and macOS.
        _policyReader = policyReader ?? ProductKeyPolicyReaderFactory.Current;
    }

    public IEnumerable<ProductKey> GetProductKeys()
    {
        var keys = new List<ProductKey>();

        try
        {
            var productKey = GetActivatedProductKeyOrNull();
            if (!string.IsNullOrWhiteSpace(productKey))
            {
                keys.Add(new ProductKey(ProductKeyOrigin.Manual, productKey!));
            }
        }
        catch (Exception exception)
        {
            Log.Error("Error while trying to read ActivatedProductKey", exception);
            ExceptionsPubSub.Instance.RequestHandling(exception, LogLevel.Silent);
        }

        try
        {
            keys.AddRange(_policyReader.ReadPolicyKeys(_config.PolicyNamespace));
        }
        catch (Exception exception)
        {
            Log.Error("Error while trying to read policy ProductKey", exception);
            ExceptionsPubSub.Instance.RequestHandling(exception, LogLevel.Silent);
        }

        return keys;
    }

    private string? GetActivatedProductKeyOrNull()
    {
        try
        {
            var activatedProductKey = _config.GetActivatedProductKeyFunc();
            // Blank values count as no key; others are upper-cased to match the case the policy
            // readers produce.
            return string.IsNullOrWhiteSpace(activatedProductKey) ? null : activatedProductKey.ToUpperInvariant();
        }
        catch (Exception exception)
        {
            Log.Error("Error while trying to read ActivatedProductKey", exception);
            ExceptionsPubSub.Instance.RequestHandling(exception, LogLevel.Silent);
            return null;
        }
    }
}
