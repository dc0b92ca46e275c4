/*
 * Wraps the outcome of one activation attempt: an activation, a server error response, or both.
 * Each constructor maps the error's Id to an ActivationErrorType once and stores it. ErrorType
 * exposes that mapping only when an error response was supplied, so a response built from an
 * activation alone reports no error. IsSuccess, IsDefinitiveRefusal and FriendlyErrorMessage are
 * all derived from ErrorType, and the message text comes from resource strings.
 */
using Lornetec.Licensing.Activation.Server;
using Lornetec.Licensing.Properties;
using Lornetec.Licensing.Validation;

namespace Lornetec.Licensing.Activation.Activator
{
    public class ActivationResponse
    {
        private readonly Server.ActivationErrorResponse? _errorResponse;
        private readonly LicenseActivation? _activation;
        private readonly ActivationErrorType _mappedErrorType;

        internal ActivationResponse(LicenseActivation activation)
        {
            _activation = activation;
            // With no error response this maps to Other, but ErrorType hides it because ErrorType
            // returns null whenever _errorResponse is null.
            _mappedErrorType = ParseForActivationErrorType(_errorResponse);
        }

        internal ActivationResponse(Server.ActivationErrorResponse errorResponse)
        {
            _errorResponse = errorResponse;
            _mappedErrorType = ParseForActivationErrorType(_errorResponse);
        }

        internal ActivationResponse(LicenseActivation activation, Server.ActivationErrorResponse errorResponse)
        {
            _activation = activation;
            _errorResponse = errorResponse;
            _mappedErrorType = ParseForActivationErrorType(_errorResponse);
        }

        internal LicenseActivation? Activation => _activation;

        public ActivationErrorType? ErrorType => _errorResponse != null ? _mappedErrorType : null;
        public string? FriendlyErrorMessage => ConstructFriendlyMessage(ErrorType);
        /// <summary>
        /// True only for an activation with no error response, so a response built with both an
        /// activation and an error is never a success.
        /// </summary>
        public bool IsSuccess => Activation != null && ErrorType == null;

        //true when the server has answered and the seat is definitively not usable (an invalid
        //or expired registration, no free seat, or a different product). A transport failure is not a refusal.
        public bool IsDefinitiveRefusal => ErrorType is ActivationErrorType.Expired
            or ActivationErrorType.NotFound
            or ActivationErrorType.TooMany
            or ActivationErrorType.ProductMismatch;

        internal static string CouldNotConnectMessage => Resources.Validator_Activate_Could_not_activate__failed_to_contact_activation_server_;

        static private string? ConstructFriendlyMessage(ActivationErrorType? errorType)
        {
            // No error means no message, so FriendlyErrorMessage is null exactly when ErrorType is
            // null.
            if (!errorType.HasValue)
            {
                return null;
            }

            // NotFound and ProductMismatch share one message, and Other and any unlisted value
            // both fall back to the unknown-reason text.
            string? friendlyMessage = errorType switch
            {
                ActivationErrorType.CouldNotConnect => Resources.Validator_Activate_Could_not_activate__failed_to_contact_activation_server_,
                ActivationErrorType.TooMany => Resources.Validator_Activate_Could_not_activate__all_your_activations_are_already_in_use_,
                ActivationErrorType.NotFound => Resources.Validator_Activate_Could_not_activate__product_key_does_not_match_,
                ActivationErrorType.ProductMismatch => Resources.Validator_Activate_Could_not_activate__product_key_does_not_match_,
                ActivationErrorType.Other => Resources.Validator_Activate_Could_not_activate_unknown_reason_,
                ActivationErrorType.Expired => Resources.Validator_Activate_Could_not_activate__invalid_or_expired_registration_key_,
                _ => Resources.Validator_Activate_Could_not_activate_unknown_reason_
            };

            return friendlyMessage;
        }

        //The server provides an error field that can be mapped here as well as formatted for localization.
        static private ActivationErrorType ParseForActivationErrorType(Server.ActivationErrorResponse? response)
        {
            // Reached only from the activation-only constructor, and ErrorType masks the result.
            if (response == null)
            {
                return ActivationErrorType.Other;
            }

            // Ids match exactly and case-sensitively, so "Too_Many" or an unrecognized id both
            // become Other, which IsDefinitiveRefusal does not count as a refusal.
            var type = response.Id switch
            {
                "too_many" => ActivationErrorType.TooMany,
                "not_found" => ActivationErrorType.NotFound,
                "could_not_connect" => ActivationErrorType.CouldNotConnect,
                "expired" => ActivationErrorType.Expired,
                "product_mismatch" => ActivationErrorType.ProductMismatch,
                _ => ActivationErrorType.Other
            };

            return type;
        }
    }
}
