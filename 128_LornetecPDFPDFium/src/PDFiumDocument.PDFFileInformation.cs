using System;

namespace Lornetec.PDF.PDFium
{
    public partial class PDFiumDocument
    {
        /// <summary>
        /// General information about a PDF file.
        /// </summary>
        public class PDFFileInformation
        {
            public PDFVersion? Version { get; }

            private uint PermissionsFlags { get; }

            /// <summary>
            /// Only an all-ones permission value counts as not protected; any other value, including
            /// zero, reads as protected.
            /// </summary>
            public bool IsProtected => PermissionsFlags != uint.MaxValue;

            public PDFFileInformation(PDFVersion? version, uint permissionsFlags)
            {
                Version = version;
                PermissionsFlags = permissionsFlags;
            }

            public enum PDFVersion
            {
                V10 = 10,
                V11 = 11,
                V12 = 12,
                V13 = 13,
                V14 = 14,
                V15 = 15,
                V16 = 16,
                V17 = 17,
            }
        }
    }
}
