/*
 * Holds an S3 bucket name and key, serialized under the names "bucket" and "key"; the constructor
 * passes a non-null check to Assert.That.
 */
using System.Runtime.Serialization;
using Lornetec.Utilities.NetStandard.Diagnostics;

namespace Lornetec.CompareMessaging.Messages
{
    [DataContract]
    public class S3Location
    {
        [DataMember(Name = "bucket")]
        public string BucketName { get; private set; }

        [DataMember(Name = "key")]
        public string Key { get; private set; }

        public S3Location(string bucketName, string key)
        {
            BucketName = bucketName;
            Key = key;

            Assert.That(VerifyDataIntegrity(), "VerifyDataIntegrity()");
        }

        /// <summary>
        /// Empty strings pass; data-contract deserialization skips the constructor, so its
        /// assertion never covers deserialized instances.
        /// </summary>
        public bool VerifyDataIntegrity()
        {
            return BucketName != null
                   && Key != null;
        }
    }
}
