/*
 * Carries the outcome of a validation backend call as read-only fields. Each constructor fills one
 * subset: identifiers with an error value, an error alone or with a value, or a results dictionary
 * with identifiers. Any field a constructor skips stays null.
 */
extern alias activation;
using System.Collections.Generic;
using activation::Lornetec.Licensing.Activation.Activator;

namespace Lornetec.CompareTool.Licensing
{
    public class ValidationBackendResult
    {
        public ValidationBackendResult(
            string identifiers,
            object errorValue)
        {
            Identifiers = identifiers;
            ErrorValue = errorValue;
        }

        /// <summary>
        /// Error is nullable, so passing null here yields an instance whose four fields are all
        /// null.
        /// </summary>
        public ValidationBackendResult(ActivationErrorType? error)
        {
            Error = error;
        }

        public ValidationBackendResult(
            ActivationErrorType? error,
            object errorValue)
        {
            Error = error;
            ErrorValue = errorValue;
        }

        public ValidationBackendResult(IDictionary<string, object> resultsDictionary, string identifiers)
        {
            ResultsDictionary = resultsDictionary;
            Identifiers = identifiers;
        }

        public readonly ActivationErrorType? Error;
        public readonly IDictionary<string, object> ResultsDictionary;
        public readonly string Identifiers;
        public readonly object ErrorValue;
    }
}
