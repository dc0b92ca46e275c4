/*
 * Makes sure a code-signing certificate loaded from a file is in the Windows Trusted Publishers
 * store for the given install scope. Install loads the certificate and uses
 * CheckCertInTrustedPublishers to look for it by thumbprint. It calls AddCertToTrustedPublishers
 * only when that lookup does not report the certificate as present. For the User scope, a copy
 * already in the machine store counts as installed, so nothing is written to the user store.
 * Uninstall leaves the store untouched and reports success.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Lornetec.Utilities.NetStandard.Files;
using log4net;

namespace Lornetec.CompareTool.Setup;

internal static class WindowsCrypt
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(WindowsCrypt));

    internal static bool Install(SetupShared.InstallScope scope, FilePath certFilePath)
    {
        Log.Info($"About to install certificate for {scope}.");
        X509Certificate2? cert = CertificateExtractor.GetCertificateFromFile((string)certFilePath);

        try
        {
            if (cert == null)
            {
                Log.Error($"Failed to load certificate from {certFilePath}.");
                return false;
            }

            // Machine-store trust applies to every user, so finding the certificate there ends a
            // user install early. A null result, meaning the machine store could not be opened,
            // falls through to the user-scope check.
            if (scope == SetupShared.InstallScope.User)
            {
                // check whether we can see the certs in the machine scope
                bool? userMachineScope = CheckCertInTrustedPublishers(
                    SetupShared.InstallScope.Machine,
                    cert
                );
                if (userMachineScope is true)
                {
                    Log.Info("Certificate is already present in the machine trusted publishers store.");
                    return true;
                }
            }

            bool? contained = CheckCertInTrustedPublishers(scope, cert);

            // Both false and null reach this branch. A store that could not be opened for reading
            // still gets an add attempt, and that attempt logs and reports its own failure.
            if (contained is not true)
            {
                Log.Info($"Certificate not found in the {scope} trusted publishers store.");
                return AddCertToTrustedPublishers(scope, cert);
            }

            Log.Info($"Certificate is present in the {scope} trusted publishers store.");

            cert.Dispose();
            return true;
        }
        finally
        {
            cert?.Dispose();
        }
    }

    internal static void Startup()
    {
    }

    internal static bool Uninstall(SetupShared.InstallScope scope)
    {
        // We're deliberately not removing this from the store of trusted publishers,
        // as the certificate is also used for Desktop WebHost DLL verification.
        return true;
    }

    internal static bool AddCertToTrustedPublishers(
        SetupShared.InstallScope scope,
        X509Certificate2 cert
    )
    {
        Log.Info($"Adding code signing certificate to \"Trusted Publishers\" store (Scope: {scope}) ...");

        // Machine scope maps to LocalMachine and User scope maps to CurrentUser, the same mapping
        // CheckCertInTrustedPublishers uses.
        StoreLocation loc = StoreLocation.LocalMachine;
        if (scope == SetupShared.InstallScope.User) loc = StoreLocation.CurrentUser;

        X509Store certStore = new(
            storeName: StoreName.TrustedPublisher,
            storeLocation: loc
        );
        try
        {
            certStore.Open(OpenFlags.ReadWrite);
        }
        catch (Exception e)
        {
            Log.Error($"Failed to open \"Trusted Publishers\" certificate store (Scope: {scope}).", e);
            certStore.Close();
            return false;
        }

        // ok stays false unless Add returns without throwing. Any add failure is therefore logged
        // and returned as false rather than thrown to the caller.
        bool ok = false;
        try
        {
            certStore.Add(cert);
            ok = true;
            Log.Info($"Added code signing certificate to \"Trusted Publishers\" store (Scope: {scope}).");
        }
        catch (Exception e)
        {
            Log.Error($"Failed to add certificate to \"Trusted Publishers\" store (Scope: {scope}).", e);
        }

        certStore.Close();

        return ok;
    }

    /// <summary>
    /// Returns true when a certificate with the same thumbprint is in the store, false when none
    /// matches, and null when the store cannot be opened. This lets callers tell a missing
    /// certificate apart from an unreadable store.
    /// </summary>
    internal static bool? CheckCertInTrustedPublishers(
        SetupShared.InstallScope scope,
        X509Certificate2 cert)
    {
        Log.Debug($"Checking if code signing certificate is in \"Trusted Publishers\" store (Scope: {scope}) ...");

        StoreLocation loc = StoreLocation.LocalMachine;
        if (scope == SetupShared.InstallScope.User) loc = StoreLocation.CurrentUser;

        X509Store certStore = new(
            storeName: StoreName.TrustedPublisher,
            storeLocation: loc
        );

        try
        {
            certStore.Open(OpenFlags.ReadOnly);
        }
        catch (Exception e)
        {
            Log.Error($"Failed to open \"Trusted Publishers\" certificate store (Scope: {scope}).", e);
            certStore.Close();
            return null;
        }

        bool contained = false;
        foreach (X509Certificate2 c in certStore.Certificates)
        {
            // Matching by thumbprint, a hash of the certificate's encoded form, finds the same
            // certificate even when the store returns a different object instance.
            if (c.Thumbprint == cert.Thumbprint)
            {
                contained = true;
                Log.Debug($"Code signing certificate is present in \"Trusted Publishers\" store (Scope: {scope}).");
                break;
            }
        }

        if (!contained)
        {
            Log.Debug($"Code signing certificate not present in \"Trusted Publishers\" store (Scope: {scope}).");
        }

        certStore.Close();

        return contained;
    }
}
