using System;

namespace Lornetec.PDF.PDFium
{
    public partial class PDFiumDocument
    {
        internal static partial class API
        {
            /// <summary>
            /// Flags used in the Annotation object.
            /// <para>0 stands for "None", the presence of an integer flag (and they're in bit-notation) indicates that a flag is set</para>
            /// </summary>
            public enum AnnotationFlag
            {
                /// <summary>
                /// None
                /// </summary>
                NONE = 0,

                /// <summary>
                /// Invisible
                /// </summary>
                INVISIBLE = 1 << 0,

                /// <summary>
                /// Hidden
                /// </summary>
                HIDDEN = 1 << 1,

                /// <summary>
                /// Print
                /// </summary>
                PRINT = 1 << 2,

                /// <summary>
                /// NoZoom
                /// </summary>
                NOZOOM = 1 << 3,

                /// <summary>
                /// NoRotate
                /// </summary>
                NOROTATE = 1 << 4,

                /// <summary>
                /// NoView
                /// </summary>
                NOVIEW = 1 << 5,

                /// <summary>
                /// ReadOnly
                /// </summary>
                READONLY = 1 << 6,

                /// <summary>
                /// Locked
                /// </summary>
                LOCKED = 1 << 7,

                /// <summary>
                /// ToggleNoView
                /// </summary>
                TOGGLENOVIEW = 1 << 8,
            }
        }
    }
}
