/*
 * Declares the older validation backend: validation and deactivation by product id and license
 * key, plus two generic API calls taking either a dictionary or raw bytes with a content type.
 */
namespace Lornetec.Licensing
{
    public interface ILegacyValidationBackend
    {
        ValidationBackendResult Validate(string productId, string licenseKey);
        System.Collections.Generic.IDictionary<string, object> Deactivate(string productId, string licenseKey);
        System.Collections.Generic.IDictionary<string, object> CallAPI(string uri, System.Collections.Generic.IDictionary<string, object> payload);
        System.Collections.Generic.IDictionary<string, object> CallAPI(string uri, byte[] payload, string contentType);
    }
}
