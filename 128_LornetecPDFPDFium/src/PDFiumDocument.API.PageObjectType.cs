using System;

namespace Lornetec.PDF.PDFium
{
    public partial class PDFiumDocument
    {
        internal static partial class API
        {
            /// <summary>The possible types of PageObjects.</summary>
            public enum PageObjectType
            {
                /// <summary>Unknown Object.</summary>
                Unknown = 0,

                /// <summary>Text Object. Can cast to <see cref="HFPDFPageObject.Text" />.</summary>
                Text = 1,

                /// <summary>Path Object. Can cast to <see cref="HFPDFPageObject.Path" />.</summary>
                Path = 2,

                /// <summary>Image Object. Can cast to <see cref="HFPDFPageObject.Image" />.</summary>
                Image = 3,

                /// <summary>Shading Object. Can cast to <see cref="HFPDFPageObject.Shading" />.</summary>
                Shading = 4,

                /// <summary>
                /// Form Object. Not Implemented: cast to <see cref="HFPDFPageObject.Form" /> not implemented.
                /// </summary>
                Form = 5,
            }
        }
    }
}
