/*
 * Holds metadata tag names as string constants, grouped into one class per metadata group so other
 * code can name tags by identifier instead of by literal. Most values come from nameof, so each
 * equals its identifier; the hyphenated names are written as literals. The classes have no state
 * and no methods.
 */
namespace Lornetec.Sweeper.Engine.Schema.Xmp
{
    class IPTC // per https://raw.githubusercontent.com/adobe/XMP-Toolkit-SDK/main/docs/XMPSpecificationPart2.pdf
    {
        /// <summary>
        /// Because these values come from nameof, renaming a constant also changes the tag string
        /// it yields.
        /// </summary>
        public const string FileVersion = nameof(FileVersion);
        public const string ObjectName = nameof(ObjectName);
        public const string Headline = nameof(Headline);
        /// <summary>
        /// C# identifiers cannot hold hyphens, so the identifier uses an underscore while the value
        /// keeps the hyphen; renaming this constant leaves "By-line" unchanged.
        /// </summary>
        public const string By_line = "By-line";
        public const string Caption_Abstract = "Caption-Abstract";
        public const string Keywords = nameof(Keywords);
        public const string Category = nameof(Category);
        public const string DateCreated = nameof(DateCreated);
        public const string DigitalCreationDate = nameof(DigitalCreationDate);
        public const string City = nameof(City);
        public const string Country_PrimaryLocationName = "Country-PrimaryLocationName";
        public const string Province_State = "Province-State";
        public const string Sub_location = "Sub-location";
        public const string OriginatingProgram = nameof(OriginatingProgram);
        public const string ProgramVersion = nameof(ProgramVersion);
    }

    class IptcExt // https://www.iptc.org/std/photometadata/specification/IPTC-PhotoMetadata
    {
        public const string ArtworkCreator = nameof(ArtworkCreator);
        public const string ImageCreatorName = nameof(ImageCreatorName);
    }


    class ICC_Profile
    {
        public const string ProfileDescription = nameof(ProfileDescription);
        public const string ProfileCreator = nameof(ProfileCreator);
    }

    class BMP // https://learn.microsoft.com/en-us/windows/win32/wic/-wic-codec-metadata-bmp
    {
        public const string LinkedProfileName = nameof(LinkedProfileName);
        public const string EmbeddedJPG = nameof(EmbeddedJPG);
        public const string EmbeddedPNG = nameof(EmbeddedPNG);
    }

    class GeoTiff
    {
        /// <summary>
        /// With nameof, the value here is exactly "GTModelTypeGeoKey", so the identifier must match
        /// the tag name letter for letter.
        /// </summary>
        public const string GTModelTypeGeoKey = nameof(GTModelTypeGeoKey);
        public const string GTRasterTypeGeoKey = nameof(GTRasterTypeGeoKey);
        public const string GeographicTypeGeoKey = nameof(GeographicTypeGeoKey);
        public const string ProjectedCSTypeGeoKey = nameof(ProjectedCSTypeGeoKey);
    }
}
