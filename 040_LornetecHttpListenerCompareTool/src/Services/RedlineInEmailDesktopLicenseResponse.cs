/*
 * Payloads for a desktop license query: the validated license details, or an error code with its
 * message.
 */
using System;

namespace Lornetec.HttpListener.CompareTool.Services;

public record RedlineInEmailDesktopLicenseResponse(
    string License,
    string DesktopVersion,
    string LicenseFingerprint,
    DateTime ValidatedAt);

public record RedlineInEmailDesktopLicenseErrorResponse(
    string Error,
    string Message);
