namespace Lornetec.Licensing
{
    /// <summary>
    /// Settings keys used by the licence validator.
    /// </summary>
    public static class Constants
    {
        /// <summary>Settings namespace of the public API services.</summary>
        public const string LornetecPublicApiServicesSettingsNamespace = "PublicApiServices";

        /// <summary>Prefix of the per-product setting that keeps the first trial expiry.</summary>
        public const string DefTradeTrialKeyPrefix = "DefTradeTrial.";
    }
}
