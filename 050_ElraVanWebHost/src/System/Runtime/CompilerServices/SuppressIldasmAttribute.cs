namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Suppresses disassembly of code within an assembly. Disassembling allows people to steal your code. We don't 
    /// want you to steal our code! We have feelings too.
    /// </summary>
    public sealed class SuppressIldasmAttribute : Attribute
    {
        /// <summary>
        /// This attribute only needs to be placed on any file in an assembly so that the compiler can recognize it at compile-time and assume 
        /// that you want to suppress disassembling protection. For simplicity, add it in a new empty file within a project and don't mess 
        /// with the contents at all.
        /// </summary>
        public SuppressIldasmAttribute()
        {
            // Do nothing.
        }
    }
}
