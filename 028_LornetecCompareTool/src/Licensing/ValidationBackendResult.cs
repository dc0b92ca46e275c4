/*
 * Immutable result of a backend validation: each constructor fills one combination of error type,
 * error value, identifiers and results dictionary, and leaves the remaining fields null. All
 * fields are readonly, so a result cannot change after it is built.
 */
using System.Collections.Generic;
using Lornetec.Licensing;

namespace Lornetec.CompareTool.Licensing
{
    public class ValidationBackendResult
    {
        public ValidationBackendResult(string identifiers, object errorValue)
        {
            Identifiers = identifiers;
            ErrorValue = errorValue;
        }

        public ValidationBackendResult(ActivationErrorType? error)
        {
            Error = error;
        }

        public ValidationBackendResult(ActivationErrorType? error, object errorValue)
        {
            Error = error;
            ErrorValue = errorValue;
        }

        public ValidationBackendResult(IDictionary<string, object> resultsDictionary, string identifiers)
        {
            ResultsDictionary = resultsDictionary;
            Identifiers = identifiers;
        }

        /// <summary>
        /// Nullable, so it is null both for results built without an error and for those given a
        /// null error.
        /// </summary>
        public readonly ActivationErrorType? Error;
        public readonly IDictionary<string, object> ResultsDictionary;
        public readonly string Identifiers;
        public readonly object ErrorValue;
    }
}
