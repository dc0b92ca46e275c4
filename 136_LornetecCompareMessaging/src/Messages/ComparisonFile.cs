/*
 * Describes where a comparison input lives and serializes that description through data-contract
 * names. The constructor sets every field and then asserts VerifyDataIntegrity. That check
 * requires a base file name and exactly one of the three locations: a local path, a URL, or an S3
 * location. An S3 location must also pass its own integrity check.
 */
using System.Runtime.Serialization;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

#nullable enable
namespace Lornetec.CompareMessaging.Messages
{
    /// <summary>
    /// Models a comparison file located in exactly one of three ways:
    /// by URL, by S3 location, or by a local filepath.
    /// </summary>
    [DataContract]
    public class ComparisonFile
    {
        [DataMember(Name = "file_name_without_extension")]
        public string? FileNameWithoutExtension { get; private set; }

        [DataMember(Name = "file_extension")]
        public string? FileExtension { get; private set; }

        [IgnoreDataMember]
        public bool HasUrl => URL != null;

        [DataMember(Name = "url")]
        public string? URL { get; private set; }

        [IgnoreDataMember]
        public bool HasS3Location => S3Location != null;

        [DataMember(Name = "s3")]
        public S3Location? S3Location { get; private set; }

        [IgnoreDataMember]
        public bool HasLocalDiskLocation => FilePath != null;

        [DataMember(Name = "file_path")]
        public string? FilePath { get; private set; }

        [IgnoreDataMember]
        public bool IsPdf => FileExtensionsUtils.ExtensionIsPdf(FileExtension);

        public ComparisonFile(
            string? fileNameWithoutExtension,
            string? fileExtension,
            string? url,
            S3Location? s3Location,
            string? filePath)
        {
            FileNameWithoutExtension = fileNameWithoutExtension;
            FileExtension = fileExtension;
            URL = url;
            S3Location = s3Location;
            FilePath = filePath;

            // Data-contract deserialization does not run this constructor, so a deserialized
            // instance is checked only when VerifyDataIntegrity is called directly.
            Assert.That(VerifyDataIntegrity());
        }

        public bool VerifyDataIntegrity()
        {
            // Only the base name is required; FileExtension may be null, in which case IsPdf
            // depends on how ExtensionIsPdf treats null.
            var hasAnyFileLike =
                FileNameWithoutExtension != null;
            var assumeLocalFile =
                HasLocalDiskLocation && !HasUrl && !HasS3Location;
            var assumeDownloadableFile =
                HasUrl && !HasS3Location && FilePath == null;
            // HasS3Location is tested first, so AssertNotNull is reached only when S3Location
            // exists. For example, a file with both a URL and a FilePath matches none of the three
            // cases and returns false.
            var assumeS3HostedFile =
                HasS3Location &&
                S3Location.AssertNotNull().VerifyDataIntegrity() &&
                !HasUrl && FilePath == null;

            return hasAnyFileLike &&
                   (assumeLocalFile || assumeDownloadableFile || assumeS3HostedFile);
        }
    }
}
