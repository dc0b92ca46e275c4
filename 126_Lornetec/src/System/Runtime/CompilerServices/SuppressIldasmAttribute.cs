namespace System.Runtime.CompilerServices
{
    public sealed class SuppressIldasmAttribute : Attribute {}
}
