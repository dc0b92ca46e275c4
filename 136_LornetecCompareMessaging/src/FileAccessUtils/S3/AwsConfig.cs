/*
 * Holds the settings of the "aws" config section: an enabled flag, a region and an access/secret
 * key pair. The region comes from the AWS_DEFAULT_REGION environment variable when available,
 * otherwise from config. Having a region switches the section on. CanUseConfigFilesCredentials
 * tells the S3 client factory whether it can use the keys.
 */
using Lornetec.Config;
using Lornetec.Utilities.NetStandard.Extensions;
using Newtonsoft.Json;
using System;

namespace Lornetec.CompareMessaging.FileAccessUtils.S3
{
    public class AwsConfig : ConfigSection
    {
        private bool m_enabled;
        private string _awsRegion;
        private string _awsSecretKey;
        private string _awsAccessKey;

        public AwsConfig(ConfigLoader cl)
        {
            enabled = Get(cl, "enabled").ToBoolean();

            // The environment value passes through NullIfEmpty first; only when that yields null
            // is the config's awsRegion read.
            awsRegion = System.Environment.GetEnvironmentVariable("AWS_DEFAULT_REGION")?.NullIfEmpty()
                        ?? Get(cl, "awsRegion");

            // A region from either source sets enabled to true even when the config's enabled
            // value was false.
            if (!awsRegion.IsNullOrEmpty())
            {
                enabled = true;
            }

            awsSecretKey = Get(cl, "awsSecretKey");
            awsAccessKey = Get(cl, "awsAccessKey");
        }

        /// <summary>
        /// Leaves enabled false and every string null.
        /// </summary>
        public AwsConfig()
        {
        }

        protected override String Label => "aws";

        public bool enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }

        public string awsRegion
        {
            get
            {
                return _awsRegion;
            }
            set
            {
                _awsRegion = value;
            }
        }

        public string awsSecretKey
        {
            get
            {
                return _awsSecretKey;
            }
            set
            {
                _awsSecretKey = value;
            }
        }

        public string awsAccessKey
        {
            get
            {
                return _awsAccessKey;
            }
            set
            {
                _awsAccessKey = value;
            }
        }

        /// <summary>
        /// Excluded from JSON; true only when neither key is null or empty.
        /// </summary>
        [JsonIgnore]
        public bool CanUseConfigFilesCredentials =>
            !awsAccessKey.IsNullOrEmpty() && !awsSecretKey.IsNullOrEmpty();
    }
}
