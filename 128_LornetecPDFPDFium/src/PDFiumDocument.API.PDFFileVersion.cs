namespace Lornetec.PDF.PDFium
{
    public partial class PDFiumDocument
    {
        internal static partial class API
        {
            /// <summary>
            /// The PDF file versions that PDFium supports working with.
            /// </summary>
            public enum PDFFileVersion
            {
                /// <summary>
                /// Each value is the version times ten, so 17 stands for 1.7.
                /// </summary>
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
