namespace Lornetec.Docx.Format.Utils;

/// <summary>
/// Marks a type whose instances are shared between threads, so every member must stay safe to
/// call concurrently (for example by never changing state after construction).
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface, Inherited = false)]
public sealed class MustBeThreadSafeAttribute : Attribute
{
}
