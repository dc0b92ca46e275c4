using System.Reflection;

/// <summary>
/// The <see cref="AssemblyVersionAttribute"/> cannot end in a wildcard when using the SDK.
/// So let's do it ourselves.
/// </summary>
[assembly: System.Reflection.AssemblyVersion("26.10.1.0")]
