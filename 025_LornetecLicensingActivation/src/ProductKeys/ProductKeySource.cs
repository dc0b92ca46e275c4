/*
 * Chooses candidate product keys for the activator and records which key ended up activated.
 * Candidates come from the product key reader and are de-duplicated case-insensitively, keeping
 * the first occurrence. Activated and Deactivated write the activated key to the activation
 * settings, logging but swallowing any failure.
 */
using Lornetec.Licensing.Activation.Activator;
using Log4NetActivation = log4net.LogManager;
using Lornetec.Licensing.Activation.ProductKeys;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;

namespace Lornetec.Licensing.Activation.ProductKeys;

internal sealed class ProductKeySource
{
    private IProductKeyReader _keyReader;
    private ILicenseActivationSettings _activationSettings;
    private LicenseActivatorConfig _config;

    private static readonly ILog Log = Log4NetActivation.GetLogger(typeof(ProductKeySource));

    public ProductKeySource(
        IProductKeyReader productKeyReader,
        ILicenseActivationSettings activationSettings,
        LicenseActivatorConfig config)
    {
        _keyReader = productKeyReader;
        _activationSettings = activationSettings;
        _config = config;
    }

    public IReadOnlyList<ProductKey> KeysPreferredOver(string? storedKey)
    {
        if (!_config.ManagedKeysReplace(_activationSettings.GetActivationKeyOrigin()))
        {
            return Array.Empty<ProductKey>();
        }

        // Policy keys come in reader order and stop at the stored key. With policy keys A then B,
        // stored "b" gives [A], stored "a" gives none, and a null stored key gives [A, B].
        return Dedupe(_keyReader.GetProductKeys()
            .Where(candidate => candidate.Origin is ProductKeyOrigin.LocalMachine or ProductKeyOrigin.CurrentUser))
            .TakeWhile(candidate => storedKey is null || !candidate.Value.EqualIgnoringCase(storedKey))
        .ToList();
    }

    public IReadOnlyList<ProductKey> RecoveryKeys(string? except)
    {
        // Includes the Manual key; with ProductKeyReader it comes first, so it wins over an equal
        // policy key during de-duplication.
        return Dedupe(_keyReader.GetProductKeys())
            .Where(candidate => except is null || !candidate.Value.EqualIgnoringCase(except))
        .ToList();
    }

    public void Activated(string? productKey)
    {
        if (string.IsNullOrWhiteSpace(productKey))
        {
            return;
        }

        try
        {
            // The comparison is case-sensitive, so a key differing only in case is written again.
            if (_activationSettings.GetActivatedProductKey() != productKey)
            {
                _activationSettings.SetActivatedProductKey(productKey);
            }
        }
        catch (Exception exception)
        {
            Log.Warn("Failed to persist ActivatedProductKey.", exception);
        }
    }

    public void Deactivated()
    {
        try
        {
            _activationSettings.SetActivatedProductKey(string.Empty);
        }
        catch (Exception exception)
        {
            Log.Warn("Failed to clear ActivatedProductKey.", exception);
        }
    }

    private static IEnumerable<ProductKey> Dedupe(IEnumerable<ProductKey> candidates)
    {
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Filtering is lazy and the set fills as items pass, so the result must be enumerated only
        // once; both callers materialize it with ToList.
        return candidates.Where(candidate => seen.Add(candidate.Value));
    }
}
