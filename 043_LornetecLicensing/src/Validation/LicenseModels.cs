namespace Lornetec.Licensing.Validation
{
    /// <summary>
    /// How a licence stands right now - the answer <see cref="IOfflineLicenseValidator"/> gives.
    /// </summary>
    public enum LicenseStatus
    {
        /// <summary>Signed, and valid today.</summary>
        Valid = 1,

        /// <summary>Signed and genuine, but past the check period.</summary>
        Lapsed,

        /// <summary>Signed and genuine, but past the grace period besides.</summary>
        Expired,

        /// <summary>The licence does not check out against the publisher's key.</summary>
        BadSignature,

        /// <summary>Signed and genuine, but issued for other hardware.</summary>
        OtherMachine,

        /// <summary>Signed and genuine, but issued for a different product.</summary>
        WrongProduct,

        /// <summary>No licence is held at all.</summary>
        Missing,

        /// <summary>A file is there, but could not be read just now.</summary>
        Unreadable,

        /// <summary>A licence could be read, but it is not one.</summary>
        Malformed,

        /// <summary>The sign-in token's format was not valid, within the 24-hour allowance.</summary>
        AuthTokenFormatInvalid24h
    }

    /// <summary>
    /// The licence tier an execution runs under.
    /// </summary>
    public enum LicenseTier
    {
        /// <summary>No licence stands for this execution.</summary>
        None,

        Standard,
        Pro,

        /// <summary>Administrator execution.</summary>
        Admin,

        /// <summary>Subscription licence.</summary>
        Subscription,

        /// <summary>One-off (perpetual) licence.</summary>
        OneOff
    }
}
