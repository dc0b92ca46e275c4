namespace Lornetec.Licensing.Settings
{
    /// <summary>
    /// Licensing client settings.
    /// </summary>
    public static class Settings
    {
        /// <summary>Base address of the v2 licensing API; routes such as "activate" are relative to it.</summary>
        public static string LicenseApiBase => "https://licensing-server.example/licensing/v2/";
    }
}
