/*
 * Gives the AWS SDK a fixed access/secret key pair held in memory. Each GetCredentials call wraps
 * the pair in a new ImmutableCredentials with a null session token.
 */
using Amazon.Runtime;

namespace Lornetec.CompareMessaging.FileAccessUtils.S3
{
    public class InMemoryS3Credentials : AWSCredentials
    {
        private readonly string _accessKey;
        private readonly string _secretKey;

        public InMemoryS3Credentials(string accessKey, string secretKey)
        {
            _accessKey = accessKey;
            _secretKey = secretKey;
        }

        public override ImmutableCredentials GetCredentials()
        {
            return new ImmutableCredentials(_accessKey, _secretKey, null);
        }
    }
}
