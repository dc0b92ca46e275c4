/*
 * Creates S3 clients for the rest of the program. On first use it decides whether to take the
 * access and secret keys from AwsConfig. If the keys are absent, it leaves credential lookup to
 * the AWS SDK's default chain.
 */
using Amazon.S3;
using log4net;

namespace Lornetec.CompareMessaging.FileAccessUtils.S3
{
    public class AmazonS3ClientFactory
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(AmazonS3ClientFactory));
        private readonly AwsConfig _awsConfig;

        private InMemoryS3Credentials _amazonCredentials;
        private bool _credentialsInitialized;

        public AmazonS3ClientFactory(AwsConfig awsConfig)
        {
            _awsConfig = awsConfig;
        }

        /// <summary>
        /// Runs on the first Get call only. If both keys are present it builds the key pair;
        /// otherwise it leaves _amazonCredentials null and only logs the fallback.
        /// </summary>
        private void InitAmazonCredentialsOnce()
        {
            if (_awsConfig.CanUseConfigFilesCredentials)
            {
                _log.Info("Amazon credentials found in the config file, will be used to access S3");
                _amazonCredentials = new InMemoryS3Credentials(_awsConfig.awsAccessKey, _awsConfig.awsSecretKey);
            }
            else
            {
                _log.Info(
                    "Amazon credentials not found in the config file, default Amazon SDK mechanism wil be used to obtain them (Environment variables access, credentials file access)");
            }

            _credentialsInitialized = true;
        }

        /// <summary>
        /// Returns a new client on every call, sharing the one cached credential object when config
        /// keys exist. Without config keys it uses the parameterless constructor so the SDK
        /// resolves credentials itself.
        /// </summary>
        public AmazonS3Client Get()
        {
            if (_credentialsInitialized == false)
                InitAmazonCredentialsOnce();

            if (_awsConfig.CanUseConfigFilesCredentials)
            {
                return new AmazonS3Client(_amazonCredentials);
            }
            
            return new AmazonS3Client();
        }
    }
}
