/*
 * Activates the OmniPage engine at most once per instance under a lock, and loads setting
 * collections from configuration files stored beside the assembly. Activation reads an OEM code
 * from the license repository, sets the license key, starts the engine with a data directory next
 * to the assembly, and asserts that the engine reports no error. Any failure other than license
 * access denial is captured, and every later call to Activate rethrows it instead of trying again.
 */
using System;
using System.IO;
using Lornetec.ThirdParty.License;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Files;
using log4net;
using OmniPageCSDK.Objects;

namespace Lornetec.OmniPage
{
    [ThreadSafe]
    public sealed class OmniPageEngine : IDisposable
    {
        private static readonly ILog _Log = LogManager.GetLogger(typeof(OmniPageEngine));

        private readonly LicenseRepository _licenseRepository;
        private readonly object _lock;

        /// <summary>
        /// Set only after _Activate returns without throwing; once it is true, Activate returns at
        /// once.
        /// </summary>
        private bool _activated;
        /// <summary>
        /// Holds the first cached failure with its original stack trace. Once it is set, _activated
        /// can never become true, so activation is never retried.
        /// </summary>
        private System.Runtime.ExceptionServices.ExceptionDispatchInfo _activationFailure;

        /// <param name="repository">
        /// Used to provide the Tungsten OEM code to use.
        /// </param>
        public OmniPageEngine(LicenseRepository repository)
        {
            _lock = new object();
            _licenseRepository = repository;
        }

        public void Activate()
        {
            lock (_lock)
            {
                if (_activated)
                    return;
                _activationFailure?.Throw();
                try
                {
                    _Activate(_licenseRepository);
                    _activated = true;
                }
                catch (LicenseAccessDeniedException)
                {
                    // Do not remember license access denied failures, because this failure might be temporary.
                    throw;
                }
                catch (Exception ex)
                {
                    _activationFailure = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex);
                    throw;
                }
            }
        }


        private static void _Activate(LicenseRepository licenseRepository)
        {
            var path = typeof(OmniPageEngine).Assembly.Location;
            // Resolves the omnipage folder beside this assembly. For example, an assembly at
            // /app/bin/Lornetec.OmniPage.dll gives /app/bin/omnipage.
            var omniDataPath = ((FilePath)path).Parent / FilePathExtensions.Dir("omnipage");
            string omniCode = licenseRepository.GetTungstenOemCode();
            Engine.SetLicenseKey(@"tungsten_license.lcxz", omniCode);
            Engine.Init("", "", true, (string)omniDataPath);
            // Init reports failure through RECERR rather than by its return value, so the status
            // is checked here. A non-OK value fails the assertion.
            Assert.That(Engine.RECERR == OmniPageCSDK.ArgTypes.RECERR.REC_OK, "Engine.RECERR == RECERR.REC_OK");

            _Log.Info("OmniPage activated");
        }

        public static void InitSettings(SettingCollection settings, string config = @"omnipage-ocr.conf")
        {
            // The config name is resolved against the executing assembly's folder, so the file
            // must sit beside that DLL.
            var configFile = FilePathExtensions.Dir(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location)) / config;
            if(!File.Exists((string)configFile))
            {
                throw new FileNotFoundException(config);
            }
            settings.Load((string)configFile);
        }

        public static  void InitPreprocessSettings(OmniPageCSDK.Objects.SettingCollection settings)
        {
            InitSettings(settings, @"omnipage-preprocess.conf");
        }

        public void Dispose()
        {
        }
    }
}
