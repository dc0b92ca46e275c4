// Stand-in for PDFTron's pdftron.PDFNet (package not served): only the members the parts call.

namespace pdftron
{
    /// <summary>
    /// Library start-up. The stand-in validates no key and unlocks nothing: it refuses a missing
    /// key, as the library does, and otherwise has nothing to set up.
    /// </summary>
    public static class PDFNet
    {
        public static void Initialize(string license_key)
        {
            if (string.IsNullOrWhiteSpace(license_key))
            {
                throw new PDFNetException("PDFNet.Initialize: no license key was given.");
            }
        }
    }

    public class PDFNetException : Exception
    {
        public PDFNetException(string message) : base(message)
        {
        }
    }
}
