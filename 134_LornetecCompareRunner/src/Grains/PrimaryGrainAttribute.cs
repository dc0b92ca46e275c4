namespace Lornetec.CompareRunner.Grains;

/// <summary>
/// Marker attribute for the primary-side interface grains.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Class, Inherited = false)]
internal sealed class PrimaryGrainAttribute : System.Attribute
{
}
