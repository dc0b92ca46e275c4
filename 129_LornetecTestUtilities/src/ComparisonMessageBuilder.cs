/*
 * Assembles the JSON text of a comparison request for tests. The fluent With methods set
 * properties and flags on one builder, and each returns that same builder so calls chain. ToString
 * then fills a fixed JSON template by string replacement. It asks private helpers for the optional
 * blocks and for where the left, right and converted files live: a local path, a URL or S3. The
 * helpers return text that still holds placeholders, so ToString must splice it in before the
 * later replacements fill in names, extensions, bucket and key base. ToString changes no state, so
 * it can be called repeatedly.
 */
using System;
using System.Globalization;
using Lornetec.CompareMessaging.Messages;
using Lornetec.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Lornetec.TestUtilities
{
    public class ComparisonMessageBuilder
    {
        /// <summary>
        /// Off until WithConvertedFiles is called. When it is on, ToString adds the
        /// left_converted_file and right_converted_file blocks.
        /// </summary>
        private bool shouldSupplyConvertedFiles = false;

        /// <summary>
        /// Has no default. If it is never set, Replace is given a null value, which deletes the
        /// placeholder, so the message carries "identifier": "".
        /// </summary>
        public string ComparisonId { get; private set; }
        public int PageLimit { get; private set; }
        public string LeftFileName { get; private set; }
        public string RightFileName { get; private set; }
        public string LeftFileExtension { get; private set; }
        public string RightFileExtension { get; private set; }
        public string S3Bucket { get; private set; }
        public string S3KeyBase { get; private set; }
        public string AccountIdentifier { get; private set; }
        public string FileRoot { get; private set; }
        /// <summary>
        /// UseLocalFiles and UseUrls start false and can only be switched on. If both are on, every
        /// location helper throws InvalidOperationException, and so does ToString.
        /// </summary>
        public bool UseLocalFiles { get; private set; }
        public bool UseUrls { get; private set; }
        public string UrlLeft { get; private set; }
        public string UrlRight { get; private set; }
        public int SizeLimit { get; private set; }
        public IncomingAlgoConfig IncomingAlgoConfig { get; private set; }
        public ComparisonType? ComparisonType { get; private set; }
        public ComparisonOutputMode? OutputMode { get; private set; }
        public RedlineOptions RedlineOptions { get; private set; }
        public RedlineMarkupCustomizations RedlineMarkupCustomizations { get; private set; }


        /// <summary>
        /// The constructor copies these into S3Bucket, S3KeyBase and AccountIdentifier. No With
        /// method changes those three properties, so every message carries these values.
        /// </summary>
        public const string DefaultS3Bucket = "lornetec-online-compare-incoming-dev";
        public const string DefaultS3KeyBase = "eggAIQwU9DQr3ovr";
        public const string DefaultAccountId = "lornetec-online-compare-test";

        /// <summary>
        /// With only these defaults, ToString describes two S3 files in DefaultS3Bucket. Their keys
        /// are the S3KeyBase value followed by /old.pdf and /new.pdf, and the page limit is 600.
        /// </summary>
        public ComparisonMessageBuilder()
        {
            S3Bucket = DefaultS3Bucket;
            S3KeyBase = DefaultS3KeyBase;
            AccountIdentifier = DefaultAccountId;
            PageLimit = 600;
            LeftFileName = "old";
            RightFileName = "new";
            LeftFileExtension = "pdf";
            RightFileExtension = "pdf";
            SizeLimit = 41943040;
        }

        public ComparisonMessageBuilder WithComparisonId(string comparisonId)
        {
            ComparisonId = comparisonId;
            return this;
        }

        /// <summary>
        /// File names and extensions go into the template exactly as given, with no JSON escaping,
        /// so they must hold no quote or backslash. Each name is joined to its extension with a dot
        /// in S3 keys and file paths.
        /// </summary>
        public ComparisonMessageBuilder WithRightFileName(string right)
        {
            RightFileName = right;
            return this;
        }

        public ComparisonMessageBuilder WithLeftFileName(string left)
        {
            LeftFileName = left;
            return this;
        }

        public ComparisonMessageBuilder WithRightFileExtension(string val)
        {
            RightFileExtension = val;
            return this;
        }

        public ComparisonMessageBuilder WithLeftFileExtension(string val)
        {
            LeftFileExtension = val;
            return this;
        }

        public ComparisonMessageBuilder WithPageLimit(int pageLimit)
        {
            PageLimit = pageLimit;
            return this;
        }

        /// <summary>
        /// A file_root entry is added only when FileRoot is non-null. An empty string still adds
        /// it, as "file_root": "".
        /// </summary>
        public ComparisonMessageBuilder WithFileRoot(string fileRoot)
        {
            FileRoot = fileRoot;
            return this;
        }

        public ComparisonMessageBuilder WithLocalFilesAccess()
        {
            UseLocalFiles = true;
            return this;
        }

        /// <summary>
        /// URL mode takes UrlLeft and UrlRight. Any that is left unset is deleted by Replace with
        /// null, which leaves "url": "" in the message.
        /// </summary>
        public ComparisonMessageBuilder WithUrlsUsage()
        {
            UseUrls = true;
            return this;
        }

        public ComparisonMessageBuilder WithLeftUrl(string url)
        {
            UrlLeft = url;
            return this;
        }

        public ComparisonMessageBuilder WithRightUrl(string url)
        {
            UrlRight = url;
            return this;
        }

        public ComparisonMessageBuilder WithSizeLimit(int limit)
        {
            SizeLimit = limit;
            return this;
        }

        public ComparisonMessageBuilder WithConvertedFiles()
        {
            shouldSupplyConvertedFiles = true;
            return this;
        }

        /// <summary>
        /// Converted files always carry the pdf extension and reuse the left and right file names.
        /// The block returned here keeps the name placeholders and embeds location tags whose
        /// bucket and key-base placeholders ToString fills later. It ends with a comma because
        /// page_limit follows it in the template.
        /// </summary>
        private string GetConvertedFileInfoTagMaybe()
        {
            if (!shouldSupplyConvertedFiles)
            {
                return string.Empty;
            }
            return @"
""left_converted_file"": {
		""file_extension"": ""pdf"",
		<LOCATION_TAG_LEFT_CONVERTED>,
		""file_name_without_extension"": ""<LEFT_FILE_NAME_GOES_HERE>""
},
""right_converted_file"": {
		""file_extension"": ""pdf"",
		<LOCATION_TAG_RIGHT_CONVERTED>,
		""file_name_without_extension"": ""<RIGHT_FILE_NAME_GOES_HERE>""
},".Replace("<LOCATION_TAG_LEFT_CONVERTED>", GetConvertedLeftLocationTag())
      .Replace("<LOCATION_TAG_RIGHT_CONVERTED>", GetConvertedRightLocationTag());
        }

        #region Lornetec Algo Overrides

        /// <summary>
        /// Each override is optional. An unset value stays null, and its key is left out of the
        /// message.
        /// </summary>
        public ComparisonMessageBuilder WithIncomingAlgoConfig(IncomingAlgoConfig incomingAlgoConfig)
        {
            IncomingAlgoConfig = incomingAlgoConfig;
            return this;
        }

        public ComparisonMessageBuilder WithComparisonType(ComparisonType comparisonType)
        {
            ComparisonType = comparisonType;
            return this;
        }

        public ComparisonMessageBuilder WithOutputMode(ComparisonOutputMode outputMode)
        {
            OutputMode = outputMode;
            return this;
        }

        public ComparisonMessageBuilder WithRedlineOptions(RedlineOptions redlineOptions)
        {
            RedlineOptions = redlineOptions;
            return this;
        }

        public ComparisonMessageBuilder WithRedlineMarkupCustomizations(RedlineMarkupCustomizations redlineMarkupCustomizations)
        {
            RedlineMarkupCustomizations = redlineMarkupCustomizations;
            return this;
        }
        #endregion

        /// <summary>
        /// The order of the Replace calls matters. The location, file-root and converted-files tags
        /// go in first because they contain placeholders such as &lt;S3KEYBASE_GOES_HERE&gt; and
        /// &lt;LEFT_FILE_NAME_GOES_HERE&gt;, which later calls fill; moved after those calls, they
        /// would leave the placeholders literally in the output. Each optional block carries its
        /// own trailing comma, and page_limit, always present, closes the object so no comma
        /// dangles.
        /// </summary>
        public override string ToString()
        {
            // Null properties such as FileRoot or UrlLeft are passed to string.Replace, which
            // deletes the placeholder instead of throwing. PageLimit and SizeLimit are formatted
            // with the invariant culture so they stay plain JSON numbers, such as the defaults 600
            // and 41943040.
            return
                @"{
	""account_identifier"": ""<ACCOUNT_ID_GOES_HERE>"",
	""celery_reply_task"": ""api.tasks.receive_completed_comparison"",
	""identifier"": ""<COMPARISON_ID_GOES_HERE>"",

	<FILE_ROOT_TAG>
    <ALGO_CONFIG>
    <COMPARISON_TYPE>
    <OUTPUT_MODE>
    <REDLINE_OPTIONS>
    <REDLINE_MARKUP_CUSTOMIZATIONS>

	""left"": {
		""file_extension"": ""<EXTENSION_LEFT>"",
		<LOCATION_TAG_LEFT>,
		""file_name_without_extension"": ""<LEFT_FILE_NAME_GOES_HERE>""
	},
	""size_limit"": <SIZE_LIMIT_TAG>,
	""right"": {
		""file_extension"": ""<EXTENSION_RIGHT>"",
		<LOCATION_TAG_RIGHT>,
		""file_name_without_extension"": ""<RIGHT_FILE_NAME_GOES_HERE>""
	},
    <CONVERTED_FILES_GO_HERE>
	""page_limit"": <PAGE_LIMIT_GOES_HERE>
}"
                    .Replace("<LOCATION_TAG_LEFT>", GetLocationTagLeft())
                    .Replace("<LOCATION_TAG_RIGHT>", GetLocationTagRight())
                    .Replace("<FILE_ROOT_TAG>", FileRoot != null ? @"""file_root"": ""<FILE_ROOT_GOES_HERE>""," : string.Empty)
                    .Replace("<ACCOUNT_ID_GOES_HERE>", AccountIdentifier)
                    .Replace("<FILE_ROOT_GOES_HERE>", FileRoot)
                    .Replace("<COMPARISON_ID_GOES_HERE>", ComparisonId)
                    .Replace("<CONVERTED_FILES_GO_HERE>", GetConvertedFileInfoTagMaybe())
                    .Replace("<EXTENSION_LEFT>", LeftFileExtension)
                    .Replace("<EXTENSION_RIGHT>", RightFileExtension)
                    .Replace("<S3BUCKET_GOES_HERE>", S3Bucket)
                    .Replace("<S3KEYBASE_GOES_HERE>", S3KeyBase) // <S3KEYBASE_GOES_HERE>/old.pdf
                    .Replace("<LEFT_URL_GOES_HERE>", UrlLeft)
                    .Replace("<RIGHT_URL_GOES_HERE>", UrlRight)
                    .Replace("<PAGE_LIMIT_GOES_HERE>", PageLimit.ToString(CultureInfo.InvariantCulture))
                    .Replace("<SIZE_LIMIT_TAG>", SizeLimit.ToString(CultureInfo.InvariantCulture))
                    .Replace("<ALGO_CONFIG>", GetAlgoConfigTagMaybe())
                    .Replace("<COMPARISON_TYPE>", GetConfigValueTagMaybe("comparison_type", ComparisonType))
                    .Replace("<OUTPUT_MODE>", GetConfigValueTagMaybe("output_mode", OutputMode))
                    .Replace("<REDLINE_OPTIONS>", GetConfigValueTagMaybe("redline_options", RedlineOptions))
                    .Replace("<REDLINE_MARKUP_CUSTOMIZATIONS>", GetConfigValueTagMaybe("redline_markup_customizations", RedlineMarkupCustomizations))
                    .Replace("<LEFT_FILE_NAME_GOES_HERE>", LeftFileName)
                    .Replace("<RIGHT_FILE_NAME_GOES_HERE>", RightFileName);
        }

        /// <summary>
        /// The ToJson result is embedded unchanged after "algo_config": and followed by a trailing
        /// comma, so it must already be valid JSON.
        /// </summary>
        private string GetAlgoConfigTagMaybe()
        {
            if (IncomingAlgoConfig == null)
                return string.Empty;

            var json = IncomingAlgoConfig.ToJson();

            return $""" "algo_config": {json},""";
        }

        /// <summary>
        /// The parameter is an object so that both nullable enums and option classes fit. An unset
        /// nullable enum boxes to null and yields no tag. StringEnumConverter writes enum values,
        /// including those nested inside option objects, as quoted names rather than numbers.
        /// </summary>
        private static string GetConfigValueTagMaybe(string configValueName, object value)
        {
            if (value == null)
                return string.Empty;

            var valueAsJson = JsonConvert.SerializeObject(value, new StringEnumConverter());

            return $""" "{configValueName}": {valueAsJson},""";
        }

        /// <summary>
        /// The file location is chosen in order: local file first, then URL, then S3 as the
        /// default. With the defaults, the right S3 key is the S3KeyBase value, a slash and
        /// new.pdf. The file_path holds only name and extension, and FileRoot is written
        /// separately.
        /// </summary>
        private string GetLocationTagRight()
        {
            if (UseUrls && UseLocalFiles)
            {
                throw new InvalidOperationException();
            }

            const string s3 = @" ""s3"": {
				""key"": ""<S3KEYBASE_GOES_HERE>/<RIGHT_FILE_NAME_GOES_HERE>.<EXTENSION_RIGHT>"",
				""bucket"": ""<S3BUCKET_GOES_HERE>""
			}";
            const string fs = @"""file_path"": ""<RIGHT_FILE_NAME_GOES_HERE>.<EXTENSION_RIGHT>""";
            const string url = @"""url"": ""<RIGHT_URL_GOES_HERE>""";

            if (UseLocalFiles)
            {
                return fs;
            }

            if (UseUrls)
            {
                return url;
            }

            return s3;
        }

        /// <summary>
        /// Follows the same rules as GetLocationTagRight but uses the left placeholders. With the
        /// defaults, the left S3 key ends in /old.pdf.
        /// </summary>
        private string GetLocationTagLeft()
        {
            if (UseUrls && UseLocalFiles)
            {
                throw new InvalidOperationException();
            }

            const string s3 = @" ""s3"": {
				""key"": ""<S3KEYBASE_GOES_HERE>/<LEFT_FILE_NAME_GOES_HERE>.<EXTENSION_LEFT>"",
				""bucket"": ""<S3BUCKET_GOES_HERE>""
			}";
            const string fs = @"""file_path"": ""<LEFT_FILE_NAME_GOES_HERE>.<EXTENSION_LEFT>""";
            const string url = @"""url"": ""<LEFT_URL_GOES_HERE>""";

            if (UseLocalFiles)
            {
                return fs;
            }

            if (UseUrls)
            {
                return url;
            }
            return s3;
        }

        /// <summary>
        /// The S3 key or path uses the left name with a fixed .pdf, whatever LeftFileExtension is.
        /// For example, LeftFileName "old" with extension "docx" still points to old.pdf.
        /// </summary>
        private string GetConvertedLeftLocationTag()
        {
            if (UseUrls && UseLocalFiles)
            {
                throw new InvalidOperationException();
            }

            const string s3 = @" ""s3"": {
				""key"": ""<S3KEYBASE_GOES_HERE>/<LEFT_FILE_NAME_GOES_HERE>.pdf"",
				""bucket"": ""<S3BUCKET_GOES_HERE>""
			}";
            const string fs = @"""file_path"": ""<LEFT_FILE_NAME_GOES_HERE>.pdf""";

            if (UseLocalFiles)
            {
                return fs;
            }

            if (UseUrls)
            {
                throw new NotImplementedException();
            }

            return s3;
        }

        /// <summary>
        /// The right counterpart of GetConvertedLeftLocationTag: RightFileName with a fixed .pdf.
        /// </summary>
        private string GetConvertedRightLocationTag()
        {
            if (UseUrls && UseLocalFiles)
            {
                throw new InvalidOperationException();
            }

            const string s3 = @" ""s3"": {
				""key"": ""<S3KEYBASE_GOES_HERE>/<RIGHT_FILE_NAME_GOES_HERE>.pdf"",
				""bucket"": ""<S3BUCKET_GOES_HERE>""
			}";
            const string fs = @"""file_path"": ""<RIGHT_FILE_NAME_GOES_HERE>.pdf""";

            if (UseLocalFiles)
            {
                return fs;
            }

            if (UseUrls)
            {
                throw new NotImplementedException();
            }

            return s3;
        }
    }
}
