using System;
using System.Linq;

namespace Lornetec.HttpListener.Services
{
    /// <summary>
    /// Validation configuration.
    /// All desktop-provided validation limits are required.
    /// </summary>
    public static class ValidationConfiguration
    {
        /// <summary>
        /// Gets supported file extensions by converting file format capabilities to extension format.
        /// </summary>
        /// <param name="fileFormatCapabilities">Desktop-provided file format capabilities</param>
        /// <returns>Array of extensions without dots (e.g., "pdf", "doc")</returns>
        public static string[] GetSupportedExtensionsFromCapabilities(string[] fileFormatCapabilities)
        {
            return fileFormatCapabilities.Select(format => NormalizeExtension(format)).ToArray();
        }

        /// <summary>
        /// Checks if an extension is supported based on file format capabilities.
        /// </summary>
        /// <param name="extension">Extension to check (with or without dot)</param>
        /// <param name="fileFormatCapabilities">Desktop-provided file format capabilities</param>
        /// <returns>True if extension is supported</returns>
        public static bool IsExtensionSupported(string extension, string[] fileFormatCapabilities)
        {
            var normalizedExtension = NormalizeExtension(extension);
            return fileFormatCapabilities.Any(format => 
                NormalizeExtension(format) == normalizedExtension);
        }

        static string NormalizeExtension(string extension)
        {
            if (string.IsNullOrEmpty(extension))
                return string.Empty;
                
            // Remove leading dot if present and convert to lowercase
            return extension.StartsWith(".", StringComparison.Ordinal)
                ? extension.Substring(1).ToLowerInvariant()
                : extension.ToLowerInvariant();
        }

        /// <summary>
        /// Validates if a file size is within acceptable limits.
        /// </summary>
        /// <param name="fileSizeBytes">File size in bytes</param>
        /// <param name="validationLimits">Desktop-provided validation limits</param>
        /// <returns>True if file size is valid</returns>
        /// <exception cref="InvalidOperationException">Thrown if validationLimits is null</exception>
        public static bool IsFileSizeValid(long fileSizeBytes, Lornetec.HttpListener.Services.V2.ValidationLimits validationLimits)
        {
            if (validationLimits == null)
                throw new InvalidOperationException("Validation limits are required from desktop - cannot validate file size");
                
            return fileSizeBytes <= validationLimits.MaxFileSizeBytes;
        }

        /// <summary>
        /// Validates if text length is within acceptable limits.
        /// </summary>
        /// <param name="textLength">Text length in characters</param>
        /// <param name="validationLimits">Desktop-provided validation limits</param>
        /// <returns>True if text length is valid</returns>
        /// <exception cref="InvalidOperationException">Thrown if validationLimits is null</exception>
        public static bool IsTextLengthValid(int textLength, Lornetec.HttpListener.Services.V2.ValidationLimits validationLimits)
        {
            if (validationLimits == null)
                throw new InvalidOperationException("Validation limits are required from desktop - cannot validate text length");
                
            return textLength >= validationLimits.MinTextLengthChars && textLength <= validationLimits.MaxTextLengthChars;
        }

        /// <summary>
        /// Gets maximum file size for display purposes.
        /// </summary>
        /// <param name="validationLimits">Desktop-provided validation limits</param>
        /// <returns>Maximum file size string in MB format</returns>
        /// <exception cref="InvalidOperationException">Thrown if validationLimits is null</exception>
        public static string GetMaxFileSizeDisplay(Lornetec.HttpListener.Services.V2.ValidationLimits validationLimits)
        {
            if (validationLimits == null)
                throw new InvalidOperationException("Validation limits are required from desktop - cannot display file size limit");
                
            return $"{validationLimits.MaxFileSizeBytes / (1024 * 1024)}MB";
        }
    }
}
