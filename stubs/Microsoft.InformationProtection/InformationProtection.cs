// Stand-in for the Microsoft Information Protection SDK (not served): the core types the callers use.
// The native MIP runtime is absent, so MIP.Initialize throws DllNotFoundException (SDK not installed);
// the other static entry points refuse to run before a successful Initialize.
using System;
using System.Threading.Tasks;
using Microsoft.InformationProtection.File;

namespace Microsoft.InformationProtection
{
    public enum Consent { AcceptAlways = 0, Accept = 1, Reject = 2 }

    public enum CacheStorageType { InMemory = 0, OnDisk = 1, OnDiskEncrypted = 2 }

    public enum LogLevel { Trace = 0, Info = 1, Warning = 2, Error = 3 }

    public enum MipComponent { File = 0, Protection = 1, Policy = 2 }

    public interface IConsentDelegate
    {
        Consent GetUserConsent(string url);
    }

    public interface IAuthDelegate
    {
        string AcquireToken(Identity identity, string authority, string resource, string claims);
    }

    public class Identity
    {
        public Identity(string email)
        {
            Email = email;
        }

        public string Email { get; }
    }

    public class ApplicationInfo
    {
        public string ApplicationId { get; set; }
        public string ApplicationName { get; set; }
        public string ApplicationVersion { get; set; }
    }

    public class MipConfiguration
    {
        public MipConfiguration(ApplicationInfo appInfo, string location, LogLevel logLevel, bool isOfflineOnly,
            CacheStorageType cacheStorageType)
        {
            ApplicationInfo = appInfo;
            Location = location;
            LogLevel = logLevel;
            IsOfflineOnly = isOfflineOnly;
            CacheStorageType = cacheStorageType;
        }

        public ApplicationInfo ApplicationInfo { get; }
        public string Location { get; }
        public LogLevel LogLevel { get; }
        public bool IsOfflineOnly { get; }
        public CacheStorageType CacheStorageType { get; }
    }

    public class MipContext : IDisposable
    {
        internal MipContext(MipConfiguration configuration)
        {
            Configuration = configuration;
        }

        internal MipConfiguration Configuration { get; }

        /// <summary>
        /// ShutDown and Dispose do nothing in this stub, while in the SDK they release the native
        /// MIP context.
        /// </summary>
        public void ShutDown()
        {
        }

        public void Dispose()
        {
        }
    }

    public static class MIP
    {
        private const string NativeLibrary = "mip_dotnet";

        /// <summary>
        /// Nothing assigns this flag and Initialize only throws, so it stays false. As a result,
        /// CreateMipContext and LoadFileProfileAsync always throw InvalidOperationException here,
        /// whereas the SDK, once initialized, builds the context and loads the profile through its
        /// native runtime.
        /// </summary>
        private static bool initialized;

        /// <summary>
        /// Loads the native MIP runtime. The stand-in has none, so this reports the SDK as not installed.
        /// </summary>
        public static void Initialize(MipComponent component, string path = null)
        {
            throw new DllNotFoundException(
                $"The Microsoft Information Protection runtime ({NativeLibrary}) is not installed" +
                (path == null ? "." : $" (looked in '{path}')."));
        }

        public static MipContext CreateMipContext(MipConfiguration configuration)
        {
            EnsureInitialized();
            return new MipContext(configuration);
        }

        public static Task<IFileProfile> LoadFileProfileAsync(FileProfileSettings settings)
        {
            EnsureInitialized();
            throw new DllNotFoundException($"The Microsoft Information Protection runtime ({NativeLibrary}) is not installed.");
        }

        private static void EnsureInitialized()
        {
            if (!initialized)
            {
                throw new InvalidOperationException("MIP.Initialize has not completed.");
            }
        }
    }
}

namespace Microsoft.InformationProtection.File
{
    public interface IFileExecutionState
    {
    }

    public interface IFileHandler : IDisposable
    {
        void RemoveProtection();
        Task<bool> CommitAsync(string outputFilePath);
    }

    public interface IFileEngine : IDisposable
    {
        Task<IFileHandler> CreateFileHandlerAsync(string inputFilePath, string actualFilePath, bool isAuditDiscoveryEnabled,
            IFileExecutionState fileExecutionState = null, bool isGetSensitivityLabelAuditDiscoveryEnabled = true);
    }

    public interface IFileProfile : IDisposable
    {
        Task<IFileEngine> AddEngineAsync(FileEngineSettings settings);
    }

    public class FileProfileSettings
    {
        public FileProfileSettings(MipContext mipContext, CacheStorageType cacheStorageType, IConsentDelegate consentDelegate)
        {
            MipContext = mipContext;
            CacheStorageType = cacheStorageType;
            ConsentDelegate = consentDelegate;
        }

        public MipContext MipContext { get; }
        public CacheStorageType CacheStorageType { get; }
        public IConsentDelegate ConsentDelegate { get; }
    }

    public class FileEngineSettings
    {
        /// <summary>
        /// loadSensitivityTypes is accepted but dropped here, and no property exposes it, while the
        /// SDK uses it to decide whether the engine loads sensitivity types.
        /// </summary>
        public FileEngineSettings(string engineId, IAuthDelegate authDelegate, string clientData, string locale,
            bool loadSensitivityTypes = false)
        {
            EngineId = engineId;
            AuthDelegate = authDelegate;
            ClientData = clientData;
            Locale = locale;
        }

        public string EngineId { get; }
        public IAuthDelegate AuthDelegate { get; }
        public string ClientData { get; }
        public string Locale { get; }
        public bool ProtectionOnlyEngine { get; set; }
        public Identity Identity { get; set; }
    }
}
