namespace Lornetec.CompareMessaging.FileAccessUtils.S3
{
    /// <summary>
    /// Builds the storage keys of comparison results: every file of a comparison lives under
    /// "accountIdentifier/comparisonId".
    /// </summary>
    public class ResultsKeyResolver
    {
        public string KeyForComparison(string accountIdentifier, string comparisonId)
        {
            return accountIdentifier + "/" + comparisonId;
        }
    }
}
