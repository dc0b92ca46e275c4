#pragma warning disable

#if !NET35_CF && !SILVERLIGHT && !WINDOWS_PHONE

namespace System.Runtime.CompilerServices {
    public sealed class SuppressIldasmAttribute : Attribute {
        public SuppressIldasmAttribute() { }
    }
}
#endif

#pragma warning restore
