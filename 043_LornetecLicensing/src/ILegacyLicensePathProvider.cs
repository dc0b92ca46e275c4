/*
 * Declares the file path of the legacy license as a read-only property.
 */
using System;
using System.Security.Cryptography;

namespace Lornetec.Licensing
{
    public interface ILegacyLicensePathProvider
    {
        String LicensePath { get; }
    }
}
