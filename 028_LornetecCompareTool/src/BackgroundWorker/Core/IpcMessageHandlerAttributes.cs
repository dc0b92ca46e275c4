namespace Lornetec.CompareTool.BackgroundWorker.Core;

/// <summary>
/// Marks a message handled from a Lornetec project file.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class ProjectHandlerAttribute : Attribute
{
}

/// <summary>
/// Marks a message that brings a single file (or raw start arguments) to the selector.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class SingleFileHandlerAttribute : Attribute
{
}

/// <summary>
/// Marks a message sent by the VSTO add-in with two files.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class VstoAddInHandlerAttribute : Attribute
{
}

/// <summary>
/// Marks a message whose resource identifiers are resolved (DMS versions, downloads) into input
/// files before a comparison starts.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class FileMutetatorAttribute : Attribute
{
}

/// <summary>
/// Marks a message that carries a selection of several files.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class MultiFileSelectionHandlerAttribute : Attribute
{
}

/// <summary>
/// Marks a message answered by a handler that takes no launch parameters (HTML operations,
/// queries and job commands).
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class ParameterlessHandlerAttribute : Attribute
{
}
