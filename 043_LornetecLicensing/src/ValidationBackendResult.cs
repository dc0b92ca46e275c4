namespace Lornetec.Licensing
{
    /// <summary>
    /// The typed result of <see cref="ILegacyValidationBackend.Validate"/>.
    /// </summary>
    public class ValidationBackendResult
    {
    }
}
