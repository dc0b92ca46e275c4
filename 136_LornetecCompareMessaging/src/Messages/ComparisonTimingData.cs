/*
 * Records UTC timestamps for the stages of a document comparison and turns some of them into a
 * string dictionary. Each On… method stamps one nullable property with DateTimeProvider.UtcNow and
 * overwrites any earlier value, except OnSharePointReceivedMessage, which keeps the first stamp.
 * The DataMember names give each stamp its key, both for data contract serialization and for
 * ToCeleryData, which reads those names by reflection and formats each stamp that is set with
 * ISOFormat.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Lornetec.Utilities.NetStandard;

namespace Lornetec.CompareMessaging.Messages
{
    [DataContract]
    public class ComparisonTimingData
    {
        /// <summary>
        /// The SharePoint stamps are private, so only the On… methods set them; having no public
        /// accessor, they are also the properties ToCeleryData enumerates.
        /// </summary>
        [DataMember(Name = "sharepoint_received_message")]
        private DateTime? SharePointReceivedMessage { get; set; } = null;

        [DataMember(Name = "sharepoint_downloaded_left")]
        private DateTime? SharePointDownloadedLeft { get; set; } = null;

        [DataMember(Name = "sharepoint_downloaded_right")]
        private DateTime? SharePointDownloadedRight { get; set; } = null;

        [DataMember(Name = "sharepoint_converted_left")]
        private DateTime? SharePointConvertedLeft { get; set; } = null;

        [DataMember(Name = "sharepoint_converted_right")]
        private DateTime? SharePointConvertedRight { get; set; } = null;

        [DataMember(Name = "sharepoint_uploaded_left")]
        private DateTime? SharePointUploadedLeft { get; set; } = null;

        [DataMember(Name = "sharepoint_uploaded_right")]
        private DateTime? SharePointUploadedRight { get; set; } = null;

        /// <summary>
        /// Compare stamps have public getters, and reflection counts a property as public when any
        /// accessor is public, so the NonPublic lookup in ToCeleryData does not return these four.
        /// </summary>
        [DataMember(Name = "compare_received_message")]
        public DateTime? CompareReceivedMessage { get; private set; } = null;

        [DataMember(Name = "compare_downloaded_files")]
        public DateTime? CompareDownloadedFiles { get; private set; } = null;

        [DataMember(Name = "compare_compared_files")]
        public DateTime? CompareComparedFiles { get; private set; } = null;

        [DataMember(Name = "compare_uploaded_files")]
        public DateTime? CompareUploadedFiles { get; private set; } = null;

        public void OnSharePointDownloadedLeft() => SharePointDownloadedLeft = DateTimeProvider.UtcNow;

        public void OnSharePointDownloadedRight() => SharePointDownloadedRight = DateTimeProvider.UtcNow;

        public void OnSharePointConvertedLeft() => SharePointConvertedLeft = DateTimeProvider.UtcNow;

        public void OnSharePointConvertedRight() => SharePointConvertedRight = DateTimeProvider.UtcNow;

        public void OnSharePointUploadedLeft() => SharePointUploadedLeft = DateTimeProvider.UtcNow;

        public void OnSharePointUploadedRight() => SharePointUploadedRight = DateTimeProvider.UtcNow;

        public void OnCompareReceivedMessage() => CompareReceivedMessage = DateTimeProvider.UtcNow;

        public void OnCompareDownloadedFiles() => CompareDownloadedFiles = DateTimeProvider.UtcNow;

        public void OnCompareComparedFiles() => CompareComparedFiles = DateTimeProvider.UtcNow;

        public void OnCompareUploadedFiles() => CompareUploadedFiles = DateTimeProvider.UtcNow;

        /** <summary>Some messages are redelivered when the CompareCore restarts.
         * This sets the date only if it is not already set.</summary> */
        public void OnSharePointReceivedMessage()
        {
            // GetValueOrDefault returns the stored stamp when there is one, so a repeat call
            // leaves it unchanged; UtcNow is still read on every call but is used only while the
            // value is null.
            SharePointReceivedMessage =
                SharePointReceivedMessage.GetValueOrDefault(defaultValue: DateTimeProvider.UtcNow);
        }

        private static string ISOFormat(DateTime? dateTime)
        {
            if (dateTime == null)
            {
                return null;
            }

            // ToUniversalTime leaves a Utc value unchanged and treats an Unspecified kind as local
            // time; the pattern writes six fractional digits (microseconds) and a literal Z, and
            // the invariant culture keeps digits and separators fixed.
            return dateTime.GetValueOrDefault()
                .ToUniversalTime()
                .ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'ffffff'Z'", CultureInfo.InvariantCulture);
        }

        /** <summary>The .NET JSON serializer DOES NOT support DateTimes.
         * Convert them manually for sending to the monitoring service.</summary> */
        public Dictionary<string, string> ToCeleryData()
        {
            Dictionary<string, string> celeryData = new Dictionary<string, string>();
            
            // Only instance properties with no public accessor are listed, which here means the
            // seven SharePoint stamps.
            foreach (PropertyInfo property in typeof(ComparisonTimingData).GetProperties(
                bindingAttr: BindingFlags.Instance | BindingFlags.NonPublic
            ))
            {
                object propertyValue = property.GetValue(this);
                
                // Skip values that haven't been set yet
                if (propertyValue == null)
                {
                    continue;
                }
                
                // get the DataMember(Name) attribute value
                string propertyCeleryName = (string) property.CustomAttributes
                    .Single(attribute => attribute.AttributeType == typeof(DataMemberAttribute))
                    .NamedArguments.Single(argument => argument.MemberName == "Name")
                    .TypedValue.Value;

                // The key is the DataMember Name read above; Single throws
                // InvalidOperationException if a listed property lacks DataMember or an explicit
                // Name, and the indexer lets a later property with the same Name overwrite an
                // earlier one.
                celeryData[propertyCeleryName] = ISOFormat((DateTime)propertyValue);
            }
            return celeryData;
        } 
    }
}
