/*
 * Groups an account identifier and a comparison id into one object; private setters mean only the
 * constructor sets them, and nulls are not rejected.
 */
namespace Lornetec.CompareMessaging.FileAccessUtils
{
    public class ComparisonDeleteParams
    {
        public string AccountIdentifier { get; private set; }
        public string ComparisonId { get; private set; }

        public ComparisonDeleteParams(string accountIdentifier, string comparisonId)
        {
            AccountIdentifier = accountIdentifier;
            ComparisonId = comparisonId;
        }
    }
}
