namespace Lornetec.Licensing.Validation
{
    public interface IOfflineLicenseValidator
    {
        LicenseSnapshot Validate();

        /// <summary>
        /// The store-free tail of <see cref="Validate()"/>, for callers that have
        /// already read the licence themselves.
        /// </summary>
        internal LicenseSnapshot Validate(LicenseActivation activation);
    }
}
