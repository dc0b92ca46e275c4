using System;
using Lornetec.Config;
using Newtonsoft.Json;

namespace Lornetec.CompareMessaging.FileAccessUtils
{
    public class StorageConfig : ConfigSection
    {
        public StorageConfig(ConfigLoader cl)
        {
            // Anything other than "local" (any letter case) keeps the S3 default.
            StorageType = string.Equals(Get(cl, "storageType"), nameof(FileAccessUtils.StorageType.Local), StringComparison.OrdinalIgnoreCase)
                ? StorageType.Local
                : StorageType.S3;

            awsDiffBucketName = Get(cl, nameof(awsDiffBucketName));
            localStorageRoot = Get(cl, nameof(localStorageRoot), ".");
        }

        /// <summary>
        /// Parameterless constructor for deserialization; S3 storage with no bucket or root set.
        /// </summary>
        public StorageConfig()
        {
            StorageType = StorageType.S3;
        }

        protected override string Label => "storage";

        public StorageType StorageType { get; set; }

        /// <summary>
        /// The S3 bucket comparison files are uploaded to and loaded from.
        /// </summary>
        public string awsDiffBucketName { get; set; }

        /// <summary>
        /// The directory that file keys are resolved under in local storage mode.
        /// </summary>
        public string localStorageRoot { get; set; }

        [JsonIgnore]
        public bool IsLocalStorageMode => StorageType == StorageType.Local;
    }
}
