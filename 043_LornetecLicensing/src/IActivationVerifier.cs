/*
 * Declares a check of a LegacyActivation against a string of identifiers.
 */
namespace Lornetec.Licensing
{
    public interface IActivationVerifier
    {
        bool VerifyActivation(LegacyActivation legacyActivation, string identifiers);
    }
}
