/*
 * Wraps the outcome of an activation call, holding an Activation, an ActivationErrorResponse, or
 * both, and derives success and a localized error message from them. The error type is resolved
 * once in each constructor. ErrorType only exposes it while an error response is present, and both
 * FriendlyErrorMessage and IsSuccess read that property.
 */
using Lornetec.Licensing.Properties;

namespace Lornetec.Licensing.v2
{
    public class ActivationResponse
    {
        private readonly ActivationErrorType? _errorType;
        private readonly ActivationErrorResponse _errorResponse;
        private readonly Activation _activation;

        public ActivationResponse(Activation activation)
        {
            _activation = activation;
            // _errorResponse is still null here, so ResolveType yields Other, which ErrorType then
            // hides.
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

        public Activation Activation => _activation;

        /// <summary>
        /// A null error response means no error type, even when no activation is held either.
        /// </summary>
        public ActivationErrorType? ErrorType => _errorResponse == null ? (ActivationErrorType?)null : _errorType;

        public string FriendlyErrorMessage => FriendlyActivationErrorMessage(ErrorType);

        /// <summary>
        /// Holding any error response makes this false, because ResolveType always returns a value;
        /// a null Activation makes it false as well.
        /// </summary>
        public bool IsSuccess => Activation != null && !ErrorType.HasValue;

        private string FriendlyActivationErrorMessage(ActivationErrorType? errorType)
        {
            // No error type gives a null message; Other and any unlisted value share the
            // unknown-reason text.
            if (errorType.HasValue) {
                switch (errorType.Value)
                {
                    case ActivationErrorType.CouldNotConnect:
                        return Resources.Validator_Activate_Could_not_activate__failed_to_contact_activation_server_;
                    case ActivationErrorType.TooMany:
                        return Resources.Validator_Activate_Could_not_activate__all_your_activations_are_already_in_use_;
                    case ActivationErrorType.NotFound:
                        return Resources.Validator_Activate_Could_not_activate__product_key_does_not_match_;
                    case ActivationErrorType.Other:
                        return Resources.Validator_Activate_Could_not_activate_unknown_reason_;
                    case ActivationErrorType.Expired:
                        return Resources.Validator_Activate_Could_not_activate__invalid_or_expired_registration_key_;
                    default:
                        return Resources.Validator_Activate_Could_not_activate_unknown_reason_;
                }
            }

            return null;
        }
    }
}
