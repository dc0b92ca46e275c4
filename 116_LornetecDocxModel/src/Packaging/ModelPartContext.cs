using Lornetec.Opc;

namespace Lornetec.Docx.Model.Packaging;

/// <summary>
///   Creates model-layer wrappers over OPC package parts.
/// </summary>
public static class ModelPartContext
{
    /// <summary>
    /// Each call makes a new wrapper, so two calls for the same part give separate objects.
    /// </summary>
    public static IModelPartContext FromOpc(OpcPart part)
    {
        return new OpcModelPartContext(part);
    }
}
