/*
 * Holds one comparison request as a data contract with snake_case member names: account and
 * comparison identifiers, left and right files, optional converted files, limits, options and
 * timing data. The constructor fills every field it takes, then checks VerifyDataIntegrity on the
 * final values. AsProperties flattens the request into name/value pairs, taking each side's first
 * S3 key segment where there is one. ToString gives the JSON form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Newtonsoft.Json;

namespace Lornetec.CompareMessaging.Messages
{
    [DataContract]
    public class CompareMessage
    {
        [DataMember(Name = "account_identifier")]
        public string AccountIdentifier { get; private set; }

        [DataMember(Name = "file_root")]
        public string FileRoot { get; private set; }

        [DataMember(Name = "identifier")]
        public string Identifier { get; private set; }

        /// <summary>
        /// No constructor parameter covers ComparisonType or OutputMode, so a constructed message
        /// keeps their default values.
        /// </summary>
        [DataMember(Name = "comparison_type")]
        public ComparisonType ComparisonType { get; private set; }

        [DataMember(Name = "output_mode")]
        public ComparisonOutputMode OutputMode { get; private set; }

        [DataMember(Name = "celery_reply_task")]
        public string CeleryReplyTask { get; private set; }

        [DataMember(Name = "left")]
        public ComparisonFile LeftFile { get; private set; }

        [DataMember(Name = "left_converted_file")]
        public ComparisonFile LeftConvertedFile { get; set; }

        [DataMember(Name = "right")]
        public ComparisonFile RightFile { get; private set; }

        [DataMember(Name = "right_converted_file")]
        public ComparisonFile RightConvertedFile { get; set; }

        [DataMember(Name = "file_conversion_attempts")]
        public int FileConversionAttempts { get; set; }

        [DataMember(Name = "page_limit")]
        public int? PageLimit { get; private set; }

        [DataMember(Name = "size_limit")]
        public long? SizeLimit { get; private set; }
        
        [DataMember(Name = "sharepoint_server_name")]
        public string SharePointServerName { get; set; }

        private ComparisonTimingData _comparisonTimingData;

        [DataMember (Name = "timing_data")]
        public ComparisonTimingData TimingData
        {
            // The getter never returns null. It creates and stores an empty instance on first read
            // when none was supplied.
            get => _comparisonTimingData ?? (_comparisonTimingData = new ComparisonTimingData());
            // A null assignment is replaced by an empty instance, so the getter's non-null rule
            // holds after deserialization too.
            private set => _comparisonTimingData = value ?? new ComparisonTimingData();
        }
        
        [DataMember(Name = "algo_config")]
        public IncomingAlgoConfig AlgoConfig { get; set; }
        
        [DataMember(Name = "redline_options")]
        public RedlineOptions RedlineOptions { get; set; }
        
        [DataMember(Name = "redline_markup_customizations")]
        public RedlineMarkupCustomizations RedlineMarkupCustomizations { get; private set; }

        public CompareMessage(string accountIdentifier, string identifier, string celeryReplyTask,
            ComparisonFile leftFile, ComparisonFile rightFile, string fileRoot, 
            ComparisonFile leftConvertedFile = null, ComparisonFile rightConvertedFile = null,
            int fileConversionAttempts = 0, int? pageLimit = null, long? sizeLimit = null,
            ComparisonTimingData timingData = null, IncomingAlgoConfig incomingAlgoConfig = null,
            RedlineOptions redlineOptions = null, RedlineMarkupCustomizations redlineMarkupCustomizations = null)
        {
            AccountIdentifier = accountIdentifier;
            Identifier = identifier;
            FileRoot = fileRoot;
            CeleryReplyTask = celeryReplyTask;
            LeftFile = leftFile;
            RightFile = rightFile;
            LeftConvertedFile = leftConvertedFile;
            RightConvertedFile = rightConvertedFile;
            FileConversionAttempts = fileConversionAttempts;
            PageLimit = pageLimit;
            SizeLimit = sizeLimit;
            AlgoConfig = incomingAlgoConfig;
            RedlineOptions = redlineOptions;
            RedlineMarkupCustomizations = redlineMarkupCustomizations;
            // The backing field is written directly, so a null timingData stays null until
            // TimingData is first read.
            _comparisonTimingData = timingData;

            // This runs after every assignment so that the check sees the final values.
            Assert.That(VerifyDataIntegrity(), "VerifyDataIntegrity()");
        }

        /// <summary>
        /// Newtonsoft honours the DataMember names, so the JSON uses snake_case keys. Members
        /// without DataMember, such as ExtendedComparisonId, are left out.
        /// </summary>
        public override string ToString() => JsonConvert.SerializeObject(this);

        private static readonly char[] separator = { '/' };

        /// <summary>
        /// LeftFile and RightFile are dereferenced here and must be non-null. The S3 pairs come
        /// last and are added only when a side's key contains a '/'.
        /// </summary>
        public (string, string)[] AsProperties()
        {
            List<(string, string)> result = new List<(string, string)>
            {
                (nameof(Identifier), Identifier),
                (nameof(AccountIdentifier), AccountIdentifier),
                ("IsOfficeComparison", IsOfficeComparison.ToString()),
                ("FileTypeLeft", LeftFile.FileExtension),
                ("FileTypeRight", RightFile.FileExtension),
                ("ComparisonType", ComparisonType.ToString())
            };
            AddS3Location(result, LeftFile.S3Location, "S3LocationLeft");
            AddS3Location(result, RightFile.S3Location, "S3LocationRight");
            return result.ToArray();
        }

        private static void AddS3Location(ICollection<(string, string)> result, S3Location s3Location, string propertyName)
        {
            var s3LocationProperty = ResolveS3LocationProperty(s3Location, propertyName);
            if (s3LocationProperty != null)
            {
                result.Add((s3LocationProperty.Value.Item1, s3LocationProperty.Value.Item2));
            }
        }

        /// <summary>
        /// The pattern matches any key containing a '/'. The value is the text before the first
        /// '/': "a/b/c.pdf" gives "a", and "/x" gives "". A key without '/' yields null, so no pair
        /// is added. A null location also yields null.
        /// </summary>
        private static (string, string)? ResolveS3LocationProperty(S3Location s3Location, string propertyName)
        {
            var dateRegex = new Regex(@".*\/.*");
            if (s3Location != null)
            {
                var key = s3Location.Key;
                if (dateRegex.IsMatch(key))
                {
                    var firstKey = (key.Split(separator))[0];
                    return (propertyName, firstKey);
                }
            }

            return null;
        }

        /// <summary>
        /// Example: account "acct" and identifier "42" give "acct/42".
        /// </summary>
        public string ExtendedComparisonId => AccountIdentifier + "/" + Identifier;

        /// <summary>
        /// False only when both original files are PDFs and neither converted file is set; any
        /// converted file or any non-PDF side makes it true.
        /// </summary>
        private bool IsOfficeComparison =>
            LeftConvertedFile != null || RightConvertedFile != null || !LeftFile.IsPdf || !RightFile.IsPdf;

        /// <summary>
        /// AccountIdentifier, Identifier and CeleryReplyTask must be non-blank, while FileRoot is
        /// not checked. LeftFile and RightFile are dereferenced, so they must be non-null.
        /// Converted files are checked only when present. Limits may be null, but a given limit
        /// must be positive: PageLimit 0 fails and null passes.
        /// </summary>
        public bool VerifyDataIntegrity() =>
            !string.IsNullOrWhiteSpace(AccountIdentifier) && !string.IsNullOrWhiteSpace(Identifier) &&
            !string.IsNullOrWhiteSpace(CeleryReplyTask) && LeftFile.VerifyDataIntegrity() &&
            RightFile.VerifyDataIntegrity() && (LeftConvertedFile == null || LeftConvertedFile.VerifyDataIntegrity()) &&
            (RightConvertedFile == null || RightConvertedFile.VerifyDataIntegrity()) &&
            (!PageLimit.HasValue || PageLimit.Value > 0) && (!SizeLimit.HasValue || SizeLimit.Value > 0);
    }
}
