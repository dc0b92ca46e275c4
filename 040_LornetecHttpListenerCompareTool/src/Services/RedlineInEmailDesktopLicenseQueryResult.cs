/*
 * Holds the outcome of a Redline in Email license query. The two factory methods build either a
 * success result with only a Snapshot, or a failure result with only an Error, so Success tells
 * callers which one to read.
 */
using System;

namespace Lornetec.HttpListener.CompareTool.Services
{
    /// <summary>
    /// Result of querying the Desktop-owned Redline in Email license snapshot.
    /// </summary>
    public sealed record RedlineInEmailDesktopLicenseQueryResult(
        bool Success,
        RedlineInEmailDesktopLicenseResponse? Snapshot,
        RedlineInEmailDesktopLicenseErrorResponse? Error)
    {
        public static RedlineInEmailDesktopLicenseQueryResult CreateSuccessResult(
            string license,
            string desktopVersion,
            string licenseFingerprint,
            DateTime validatedAt) =>
            new(true, new RedlineInEmailDesktopLicenseResponse(license, desktopVersion, licenseFingerprint, validatedAt), null);

        public static RedlineInEmailDesktopLicenseQueryResult CreateErrorResult(string error, string message) =>
            new(false, null, new RedlineInEmailDesktopLicenseErrorResponse(error, message));
    }
}
