using System.Runtime.Serialization;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.CompareMessaging.Messages
{
    /// <summary>
    /// Wire names come from the DataMember Name values, not the property names. Renaming a property
    /// is safe for the wire format, but changing a Name breaks messages already exchanged.
    /// </summary>
    [DataContract]
    public class File
    {
        /// <summary>
        /// These backing fields hold the state behind the DataMember properties. The properties
        /// have private setters, so after construction the values change only through
        /// deserialization.
        /// </summary>
        private string _fileNameWithoutExtension;
        private string _fileExtension;
        private string _uRL;
        private string _filePath;
        private S3Location _s3Location;

        /// <summary>
        /// The filename of this <see cref="File" /> (not including the file extension).
        /// </summary>
        [DataMember(Name = "file_name_without_extension")]
        public string FileNameWithoutExtension { get => _fileNameWithoutExtension; private set => _fileNameWithoutExtension = value; }

        /// <summary>
        /// The file extension of this <see cref="File" /> (including the period e.g. ".pdf"). Can be null. 
        /// </summary>
        [DataMember(Name = "file_extension")]
        public string FileExtension { get => _fileExtension; private set => _fileExtension = value; }

        /// <summary>
        /// If present, a direct link to download the file.
        /// </summary>
        [DataMember(Name = "url")]
        public string URL { get => _uRL; private set => _uRL = value; }

        /// <summary>
        /// If present, the source directory OR absoulte full path of the file on the local machine.
        /// </summary>
        [DataMember(Name = "file_path")]
        public string FilePath { get => _filePath; private set => _filePath = value; }

        /// <summary>
        /// Where we can download the file from S3.
        /// </summary>
        [DataMember(Name = "s3")]
        public S3Location S3Location { get => _s3Location; private set => _s3Location = value; }

        /// <summary>
        /// True if this The <see cref="File" /> has a url, else false.
        /// </summary>
        [IgnoreDataMember]
        public bool HasUrl => URL != null;


        /// <summary>
        /// True if this The <see cref="File" /> has an s3 location, else false.
        /// </summary>
        [IgnoreDataMember]
        public bool HasS3Location => S3Location != null;


        /// <summary>
        /// True if <see cref="File" /> has File Path, else false.
        /// This is mainly used in a test environment where we have messages coming from the local machines.
        /// </summary>
        [IgnoreDataMember]
        public bool HasLocalDiskLocation => FilePath != null;

        /// <summary>
        /// True if the extension of this <see cref="File" />'s file is PDF.
        /// Otherwise, false.
        /// </summary>
        [IgnoreDataMember]
        public bool IsPdf => FileExtension.ExtensionIsPdf();

        /// <summary>
        /// Creates a new <see cref="File" />.
        /// </summary>
        /// <remarks>
        /// Any logic which ensures correct data integrity will NOT be performed when using this constructor with a deserialized message.
        /// </remarks>
        /// <param name="fileNameWithoutExtension">The filename of <see cref="File" /></param>
        /// <param name="fileExtension">The extension of <see cref="File" /> (including the period: e.g. .txt)</param>
        /// <param name="url">(Optional) The URL to locate the file</param>
        /// <param name="s3Location">(Optional) The S3Location to locate the file</param>
        /// <param name="filePath">(Optional) The file path to locate this file</param>
        public File(string fileNameWithoutExtension, string fileExtension, string url, S3Location s3Location,
            string filePath)
        {
            // All fields are assigned before the integrity check, because the check reads every
            // source property.
            FileNameWithoutExtension = fileNameWithoutExtension;
            FileExtension = fileExtension;
            URL = url;
            S3Location = s3Location;
            FilePath = filePath;

            // Checked only on this constructor path. A deserialized instance does not run this
            // constructor, so its fields are never validated here; call VerifyDataIntegrity
            // explicitly on received messages.
            Assert.That(VerifyDataIntegrity());
        }

        /// <summary>
        /// Verifies the data integrity for this <see cref="Messages.File" />.
        /// Ensures that:
        /// 1) FileNameWithoutExtension is populated;
        /// 2) One of the following options are populated (XOR):
        ///      <see cref="HasLocalDiskLocation" />
        ///      <see cref="HasUrl" />
        ///      <see cref="HasS3Location" />
        /// </summary>

        public bool VerifyDataIntegrity()
        {
            // required fields have been set
            var integrated = FileNameWithoutExtension != null;

            // Only one of the below statements should be true.
            var localDiskLocation = HasLocalDiskLocation && !HasUrl && !HasS3Location;
            // FilePath == null is the same test as !HasLocalDiskLocation. Each of the three flags
            // needs exactly one source set, so at most one of them can be true, and a File with no
            // source or with two sources fails.
            var URLLocation = HasUrl && !HasS3Location && FilePath == null;
            // The local named S3Location shadows the property, so this.S3Location is needed to
            // reach the property. The nested S3Location check runs only when an S3 location is
            // present, because && short-circuits on HasS3Location.
            var S3Location = HasS3Location && this.S3Location.AssertNotNull().VerifyDataIntegrity() && !HasUrl && FilePath == null;

            // all integrated, with at least 1 best source available to pull from
            return integrated && (localDiskLocation || URLLocation || S3Location);
        }
    }
}
