/*
 * Supplies the current product description through a replaceable factory and tells whether a
 * product id string is the standard or the pro desktop id. ProductInfoProvider holds one static
 * delegate, and every read of ProductInfo calls it again. Setup therefore changes what all later
 * readers see, until RevertToDefaultLogic restores the built-in factory. ProductInfoHelper
 * compares ids against the provider's two constants.
 */
namespace Lornetec.ExceptionHandling
{
    using System;
    using Lornetec.Utilities.NetStandard.Extensions;


    public static class ProductInfoProvider
    {
        public const string StandardDesktopName = "lornetec-compare";
        public const string ProDesktopName = "lornetec-legal";

        /// <summary>
        /// Builds a new object on each call, with the standard id and a 14-day trial, so a caller
        /// that changes the result does not affect later reads.
        /// </summary>
        private static readonly Func<ProductInfo> internalDefaultLogic =
          () => new() { ProductId = StandardDesktopName, EuaUrl = "https://product.example/terms", ObtainUrl = "https://product.example", TrialLengthDays = 14 };

        /// <summary>
        /// Shared static with no locking, which Setup and RevertToDefaultLogic reassign.
        /// </summary>
        private static Func<ProductInfo> currentLogic = internalDefaultLogic;

        /// <summary>
        /// Calls the current delegate each time, so two reads may return different instances; if
        /// Setup was given null, this read throws NullReferenceException.
        /// </summary>
        public static ProductInfo ProductInfo => currentLogic();

        public static void Setup(Func<ProductInfo> newLogic)
        {
            currentLogic = newLogic;
        }

        public static void RevertToDefaultLogic()
        {
            currentLogic = internalDefaultLogic;
        }
    }

    public static class ProductInfoHelper
    {
        /// <summary>
        /// Null or empty ids are never Pro; the comparison ignores case, so "LORNETEC-LEGAL"
        /// matches.
        /// </summary>
        public static bool IsProductIdPro(this string productId)
          => !string.IsNullOrEmpty(productId) && ProductInfoProvider.ProDesktopName.EqualIgnoringCase(productId);

        /// <summary>
        /// Follows the same rule as IsProductIdPro but checks the standard id, so null or empty
        /// gives false.
        /// </summary>
        public static bool IsProductIdStandard(this string productId)
          => !string.IsNullOrEmpty(productId) && ProductInfoProvider.StandardDesktopName.EqualIgnoringCase(productId);
    }

    /// <summary>
    /// Plain mutable holder with no validation, so the strings may be null and TrialLengthDays may
    /// be zero or negative.
    /// </summary>
    public class ProductInfo
    {
        private string m_productId;
        private string m_obtainUrl;
        private string m_euaUrl;
        private int m_trialLengthDays;

        public string ProductId
        {
            get => m_productId;
            set => m_productId = value;
        }

        public string ObtainUrl
        {
            get => m_obtainUrl;
            set => m_obtainUrl = value;
        }

        public string EuaUrl
        {
            get => m_euaUrl;
            set => m_euaUrl = value;
        }

        public int TrialLengthDays
        {
            get => m_trialLengthDays;
            set => m_trialLengthDays = value;
        }
    }
}
