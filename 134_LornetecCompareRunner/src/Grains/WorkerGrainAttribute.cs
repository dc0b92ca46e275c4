namespace Lornetec.CompareRunner.Grains;

/// <summary>
/// Marker attribute for worker-side interface grains.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Class, Inherited = false)]
internal sealed class WorkerGrainAttribute : System.Attribute
{
}
