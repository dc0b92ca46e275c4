/*
 * Categories of activation failure, from connection trouble to a product mismatch.
 */
namespace Lornetec.Licensing.Activation.Activator;

public enum ActivationErrorType
{
    CouldNotConnect,
    TooMany,
    NotFound,
    Other,
    Expired,
    ProductMismatch
}
