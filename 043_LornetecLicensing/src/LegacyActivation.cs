namespace Lornetec.Licensing
{
    /// <summary>
    /// An activation from the legacy (pre-v2) licensing scheme, checked by
    /// <see cref="IActivationVerifier"/> against a string of identifiers.
    /// </summary>
    public class LegacyActivation
    {
    }
}
