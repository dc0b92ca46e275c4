/*
 * Wraps the outcome of an activation attempt: an activation, an error response, or both. It
 * derives success and a localized user message from them. The error type is resolved once at
 * construction, but ErrorType exposes it only when an error response is present.
 */
using Lornetec.Licensing.Properties;

namespace Lornetec.Licensing;

public class ActivationResponse
{
    private readonly ActivationErrorType? _errorType;
    private readonly ActivationErrorResponse? _errorResponse;
    private readonly Activation? _activation;

    public ActivationResponse(Activation activation)
    {
        _activation = activation;
        _errorType = LicenseUtils.ResolveType(_errorResponse);
    }

    public ActivationResponse(ActivationErrorResponse errorResponse)
    {
        _errorResponse = errorResponse;
        _errorType = LicenseUtils.ResolveType(_errorResponse);
    }

    public ActivationResponse(Activation activation, ActivationErrorResponse errorResponse)
    {
        _activation = activation;
        _errorResponse = errorResponse;
        _errorType = LicenseUtils.ResolveType(_errorResponse);
    }

    public Activation? Activation => _activation;

    /// <summary>
    /// A response built from an activation alone therefore always reports a null ErrorType,
    /// whatever the resolver returned.
    /// </summary>
    public ActivationErrorType? ErrorType =>
        _errorResponse != null
            ? _errorType
            : null;

    /// <summary>
    /// NotFound and ProductMismatch share the same message, and Other and any unlisted value fall
    /// back to the unknown-reason text.
    /// </summary>
    public string? FriendlyErrorMessage =>
        ErrorType switch 
        {
            null => null,
            ActivationErrorType.CouldNotConnect => Resources.Validator_Activate_Could_not_activate__failed_to_contact_activation_server_,
            ActivationErrorType.TooMany => Resources.Validator_Activate_Could_not_activate__all_your_activations_are_already_in_use_,
            ActivationErrorType.NotFound => Resources.Validator_Activate_Could_not_activate__product_key_does_not_match_,
            ActivationErrorType.ProductMismatch => Resources.Validator_Activate_Could_not_activate__product_key_does_not_match_,
            ActivationErrorType.Other => Resources.Validator_Activate_Could_not_activate_unknown_reason_,
            ActivationErrorType.Expired => Resources.Validator_Activate_Could_not_activate__invalid_or_expired_registration_key_,
            _ => Resources.Validator_Activate_Could_not_activate_unknown_reason_
        };

    /// <summary>
    /// Requires an activation and no resolved error type; when both constructor arguments are
    /// given, success depends on the resolver returning null for that error response.
    /// </summary>
    public bool IsSuccess => Activation is not null && !ErrorType.HasValue;
}
