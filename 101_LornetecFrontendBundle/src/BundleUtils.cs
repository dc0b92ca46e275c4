/*
 * Turns .NET values into JavaScript literal text and runs browser JavaScript callbacks on a
 * background task, passing each argument as JSON. Callers hand in either a Result, which becomes a
 * success flag plus an optional message, or a plain argument list. Both paths end in one private
 * routine that serializes the arguments, invokes the callback once and then disposes it. A
 * separate extension maps each supported culture to the bundle's matching locale.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using CefSharp;
using CefSharp.Web;
using Lornetec.Culture;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.FrontendBundle
{
    public static class BundleUtils
    {
        /// <summary>
        /// Yields text usable as a JavaScript literal: null, true and false come out bare; numbers
        /// use the invariant culture, so 1.5 stays "1.5" even under de-DE; anything else, strings
        /// included, is written as indented camelCase JSON, so "a" becomes "\"a\"".
        /// </summary>
        public static string Stringify(object? value)
        {
            if (value == null)
                return "null";
            if (value is bool boolValue)
                return boolValue ? "true" : "false";
            if (value is int || value is long || value is float || value is double || value is decimal)
                return Convert.ToString(value, CultureInfo.InvariantCulture);

            var settings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented,
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            };
            return JsonConvert.SerializeObject(value, settings);
        }

        /// <summary>
        /// Returns as soon as the task is queued, so the callback runs after the caller continues,
        /// and an exception thrown inside the task does not reach the caller.
        /// </summary>
        private static void ExecuteCallbackSync(object? callback, object[] serializedArgs)
        {
            _ = Task.Run(async () =>
            {
                if (callback is IJavascriptCallback jsCallback)
                {
                    try
                    {
                        // Arguments already wrapped as JsonString pass through unchanged; every
                        // other argument is serialized to JSON first, so a string "x" reaches
                        // JavaScript as the string x.
                        var jsArgs = serializedArgs.Select(a => a is not JsonString ? new JsonString(JsonConvert.SerializeObject(a)) : a).ToArray();
                        _ = await jsCallback.ExecuteAsync(jsArgs);
                    }
                    finally
                    {
                        // Disposing after the call means each callback object can be executed only
                        // once.
                        jsCallback.Dispose();
                    }
                }
                else
                {
                    throw new InvalidOperationException("Callback is not an IJavascriptCallback");
                }
            });
        }

        public static void ExecuteCallbackWithResult(this object callback, Result result)
        {
            // Success becomes [true] and Failure("x") becomes [false, "x"]; any other Result
            // subtype calls back with no arguments.
            var serializedArgs = result switch
            {
                Result.Success => [true],
                Result.Failure(var message) => [false, message],
                _ => Array.Empty<object>()
            };

            ExecuteCallbackSync(callback, serializedArgs);
        }

        public static void ExecuteCallbackWithCorrectSerialization(object? callback, List<object?>? results = null)
        {
            // A null or empty list calls the callback with no arguments.
            object[] serializedArgs = results?.Count > 0
                ? results.Select(result => result).ToArray()
                : [];

            ExecuteCallbackSync(callback, serializedArgs);
        }

        /// <summary>
        /// Succeeded is fixed by the subtype: true for Success, false for Failure.
        /// </summary>
        public abstract record Result(bool Succeeded)
        {
            public record Success() : Result(Succeeded: true);

            public record Failure(string Message) : Result(Succeeded: false);
        }
    }
}


namespace Lornetec.FrontendBundle
{
    internal static class SupportedCultureExtensions
    {
        public static Lornetec.FrontendBundle.ELocale ToLocale(
            this Lornetec.Culture.SupportedCulture culture)
        {
            Lornetec.FrontendBundle.ELocale locale;

            switch( culture )
            {
                case Lornetec.Culture.SupportedCulture.EnUS:
                    locale = Lornetec.FrontendBundle.ELocale.EnUS;
                    break;
                case Lornetec.Culture.SupportedCulture.DeDE:
                    locale = Lornetec.FrontendBundle.ELocale.DeDE;
                    break;
                case Lornetec.Culture.SupportedCulture.FrFR:
                    locale = Lornetec.FrontendBundle.ELocale.FrFR;
                    break;
                case Lornetec.Culture.SupportedCulture.PlPL:
                    locale = Lornetec.FrontendBundle.ELocale.PlPL;
                    break;
                case Lornetec.Culture.SupportedCulture.FilPH:
                    locale = Lornetec.FrontendBundle.ELocale.FilPH;
                    break;
                case Lornetec.Culture.SupportedCulture.EsES:
                    locale = Lornetec.FrontendBundle.ELocale.EsES;
                    break;
                case Lornetec.Culture.SupportedCulture.JaJP:
                    locale = Lornetec.FrontendBundle.ELocale.JaJP;
                    break;
                case Lornetec.Culture.SupportedCulture.NlNL:
                    locale = Lornetec.FrontendBundle.ELocale.NlNL;
                    break;
                case Lornetec.Culture.SupportedCulture.PtBR:
                    locale = Lornetec.FrontendBundle.ELocale.PtBR;
                    break;
                case Lornetec.Culture.SupportedCulture.SvSE:
                    locale = Lornetec.FrontendBundle.ELocale.SvSE;
                    break;
                default:
                    // Any culture without a case above throws instead of falling back to a default
                    // locale.
                    throw new InvalidCaseException(culture);
            }

            return locale;
        }
    }
}
