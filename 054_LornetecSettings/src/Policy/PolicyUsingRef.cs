/*
 * Pairs a namespace prefix with the namespace it stands for.
 */
namespace Lornetec.Settings.Policy;

public sealed class PolicyUsingRef(string prefix, string @namespace)
{
    public string Prefix { get; } = prefix;

    public string Namespace { get; } = @namespace;
}
