/*
 * Supplies shared drawing data and document images to the custom controls, using static members
 * only: six vector geometries are parsed from path strings once, during type initialization, and
 * four document images are built on first read. Each image property caches its result in a
 * nullable backing field. It fills that field through GetImageSource, which turns a fixed file
 * name into an ImageSource. If that throws, GetImageSource passes the exception to the shared
 * exception publisher and returns null. Callers need no setup call before reading any member, but
 * they must handle a null image.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Lornetec.ExceptionHandling;
using Lornetec.WPF.Extensions;

namespace Lornetec.CompareTool.CustomControls
{
    /// <summary>
    /// Holds no per-instance state: every member is static, so all readers share the same Geometry
    /// and ImageSource objects.
    /// </summary>
    public class IconProvider
    {
        // Print
        private static readonly Geometry PrintData = Geometry.Parse("F1 M48,48z M0,0z M32.9,15.6L32.9,9 15.1,9 15.1,15.6 12.1,15.6 12.1,6 35.9,6 35.9,15.6z M7,18.6L41,18.6 12.1,18.6z M36.95,23.35Q37.55,23.35 38,22.9 38.45,22.45 38.45,21.85 38.45,21.25 38,20.8 37.55,20.35 36.95,20.35 36.35,20.35 35.9,20.8 35.45,21.25 35.45,21.85 35.45,22.45 35.9,22.9 36.35,23.35 36.95,23.35z M32.9,39L32.9,29.4 15.1,29.4 15.1,39z M35.9,42L12.1,42 12.1,33.2 4,33.2 4,20.9Q4,18.65 5.525,17.125 7.05,15.6 9.3,15.6L38.7,15.6Q40.95,15.6 42.475,17.125 44,18.65 44,20.9L44,33.2 35.9,33.2z M41,30.2L41,20.9Q41,19.9 40.35,19.25 39.7,18.6 38.7,18.6L9.3,18.6Q8.3,18.6 7.65,19.25 7,19.9 7,20.9L7,30.2 12.1,30.2 12.1,26.4 35.9,26.4 35.9,30.2z");

        // Open
        private static readonly Geometry OpenData = Geometry.Parse("F1 M48,48z M0,0z M17.3,32.8L29,21.1 29,27.3 32,27.3 32,16 20.7,16 20.7,19 26.85,19 15.2,30.65z M24,44Q19.9,44 16.25,42.425 12.6,40.85 9.875,38.125 7.15,35.4 5.575,31.75 4,28.1 4,24 4,19.85 5.575,16.2 7.15,12.55 9.875,9.85 12.6,7.15 16.25,5.575 19.9,4 24,4 28.15,4 31.8,5.575 35.45,7.15 38.15,9.85 40.85,12.55 42.425,16.2 44,19.85 44,24 44,28.1 42.425,31.75 40.85,35.4 38.15,38.125 35.45,40.85 31.8,42.425 28.15,44 24,44z M24,41Q31.1,41 36.05,36.025 41,31.05 41,24 41,16.9 36.05,11.95 31.1,7 24,7 16.95,7 11.975,11.95 7,16.9 7,24 7,31.05 11.975,36.025 16.95,41 24,41z M24,24z");
        // Save
        private static readonly Geometry SaveData = Geometry.Parse("F1 M48,48z M0,0z M42,13.85L42,39Q42,40.2 41.1,41.1 40.2,42 39,42L9,42Q7.8,42 6.9,41.1 6,40.2 6,39L6,9Q6,7.8 6.9,6.9 7.8,6 9,6L34.15,6z M39,15.2L32.8,9 9,9 9,39 39,39z M24,35.75Q26.15,35.75 27.675,34.225 29.2,32.7 29.2,30.55 29.2,28.4 27.675,26.875 26.15,25.35 24,25.35 21.85,25.35 20.325,26.875 18.8,28.4 18.8,30.55 18.8,32.7 20.325,34.225 21.85,35.75 24,35.75z M11.65,18.8L29.55,18.8 29.55,11.65 11.65,11.65z M9,15.2L9,39 9,9z");

        // Save to cloud
        private static readonly Geometry CloudData = Geometry.Parse("F1 M48,48z M0,0z M12.5,40Q8.2,40 5.1,36.9 2,33.8 2,29.5 2,25.6 4.475,22.625 6.95,19.65 10.85,19.05 11.85,14.2 15.55,11.125 19.25,8.05 24.1,8.05 29.75,8.05 33.575,12.125 37.4,16.2 37.4,21.9L37.4,23.1Q41,23 43.5,25.425 46,27.85 46,31.55 46,35 43.5,37.5 41,40 37.55,40L25.5,40Q24.3,40 23.4,39.1 22.5,38.2 22.5,37L22.5,24.1 18.35,28.25 16.2,26.1 24,18.3 31.8,26.1 29.65,28.25 25.5,24.1 25.5,37 37.55,37Q39.8,37 41.4,35.4 43,33.8 43,31.55 43,29.3 41.4,27.7 39.8,26.1 37.55,26.1L34.4,26.1 34.4,21.9Q34.4,17.45 31.375,14.25 28.35,11.05 23.9,11.05 19.45,11.05 16.4,14.25 13.35,17.45 13.35,21.9L12.4,21.9Q9.3,21.9 7.15,24.075 5,26.25 5,29.45 5,32.55 7.2,34.775 9.4,37 12.5,37L19.5,37 19.5,40z M24,25.5z");

        // Copy
        private static readonly Geometry CopyData = Geometry.Parse("F1 M24,24z M0,0z M19.53,8L14,2.47C13.8595,2.32931,13.6688,2.25018,13.47,2.25L11,2.25C10.2707,2.25 9.57118,2.53973 9.05546,3.05546 8.53973,3.57118 8.25,4.27065 8.25,5L8.25,6.25 7,6.25C6.27065,6.25 5.57118,6.53973 5.05546,7.05546 4.53973,7.57118 4.25,8.27065 4.25,9L4.25,19C4.25,19.7293 4.53973,20.4288 5.05546,20.9445 5.57118,21.4603 6.27065,21.75 7,21.75L14,21.75C14.7293,21.75 15.4288,21.4603 15.9445,20.9445 16.4603,20.4288 16.75,19.7293 16.75,19L16.75,17.75 17,17.75C17.7293,17.75 18.4288,17.4603 18.9445,16.9445 19.4603,16.4288 19.75,15.7293 19.75,15L19.75,8.5C19.7421,8.3116,19.6636,8.13309,19.53,8z M14.25,4.81L17.19,7.75 14.25,7.75 14.25,4.81z M15.25,19C15.25,19.3315 15.1183,19.6495 14.8839,19.8839 14.6495,20.1183 14.3315,20.25 14,20.25L7,20.25C6.66848,20.25 6.35054,20.1183 6.11612,19.8839 5.8817,19.6495 5.75,19.3315 5.75,19L5.75,9C5.75,8.66848 5.8817,8.35054 6.11612,8.11612 6.35054,7.8817 6.66848,7.75 7,7.75L8.25,7.75 8.25,15C8.25,15.7293 8.53973,16.4288 9.05546,16.9445 9.57118,17.4603 10.2707,17.75 11,17.75L15.25,17.75 15.25,19z M17,16.25L11,16.25C10.6685,16.25 10.3505,16.1183 10.1161,15.8839 9.8817,15.6495 9.75,15.3315 9.75,15L9.75,5C9.75,4.66848 9.8817,4.35054 10.1161,4.11612 10.3505,3.8817 10.6685,3.75 11,3.75L12.75,3.75 12.75,8.5C12.7526,8.69811 12.8324,8.88737 12.9725,9.02747 13.1126,9.16756 13.3019,9.24741 13.5,9.25L18.25,9.25 18.25,15C18.25,15.3315 18.1183,15.6495 17.8839,15.8839 17.6495,16.1183 17.3315,16.25 17,16.25z");

        // Email
        private static readonly Geometry EmailData = Geometry.Parse("F1 M48,48z M0,0z M7,40Q5.8,40 4.9,39.1 4,38.2 4,37L4,11Q4,9.8 4.9,8.9 5.8,8 7,8L41,8Q42.2,8 43.1,8.9 44,9.8 44,11L44,37Q44,38.2 43.1,39.1 42.2,40 41,40z M24,24.9L7,13.75 7,37 41,37 41,13.75z M24,21.9L40.8,11 7.25,11z M7,13.75L7,11 7,37z");

        /// <summary>
        /// Each of these six properties returns the same parsed instance on every read, so no path
        /// string is parsed again after type initialization.
        /// </summary>
        public static Geometry PrintGeometry => PrintData;
        public static Geometry OpenGeometry => OpenData;
        public static Geometry SaveGeometry => SaveData;
        public static Geometry CloudGeometry => CloudData;
        public static Geometry CopyGeometry => CopyData;
        public static Geometry EmailGeometry => EmailData;

        /// <summary>
        /// Stays null until a read of PdfDocumentIcon gets a non-null image back from
        /// GetImageSource; the other three backing fields below follow the same pattern.
        /// </summary>
        private static ImageSource? pdfDocumentIcon;
        /// <summary>
        /// The ??= assignment calls GetImageSource only while the field is null. A failed lookup
        /// returns null, and null is stored, so the next read tries again instead of keeping the
        /// failure.
        /// </summary>
        public static ImageSource? PdfDocumentIcon => pdfDocumentIcon ??= GetImageSource("name.pdf");

        private static ImageSource? docxDocumentIcon;
        /// <summary>
        /// Same lazy caching as PdfDocumentIcon; only the file name passed to GetImageSource
        /// differs, here and in the two properties below.
        /// </summary>
        public static ImageSource? DocxDocumentIcon => docxDocumentIcon ??= GetImageSource("name.docx");

        private static ImageSource? excelDocumentIcon;
        public static ImageSource? ExcelDocumentIcon => excelDocumentIcon ??= GetImageSource("name.xlsx");

        private static ImageSource? powerPointDocumentIcon;
        public static ImageSource? PowerPointDocumentIcon => powerPointDocumentIcon ??= GetImageSource("name.pptx");

        /// <summary>
        /// Returns the image for filename, or null when producing it throws; the exception is not
        /// rethrown, so callers see only the null.
        /// </summary>
        public static ImageSource? GetImageSource(string filename)
        {
            try
            {
                // GetNewIcon is an extension method from Lornetec.WPF.Extensions called on the
                // file-name string.
                return filename.GetNewIcon();
            }
            catch (Exception ex)
            {
                // Hands the exception to the shared ExceptionsPubSub instance rather than letting
                // it propagate out of a property getter; execution then falls through to the null
                // return.
                ExceptionsPubSub.Instance.RequestHandling(ex);
            }

            // Reached only after a caught exception, since the try block returns on success.
            return null;
        }
    }
}
