using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using NJsonSchema;
using NJsonSchema.Validation;
using Lornetec.Ioc;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using log4net;
using System.Linq;
using System.Configuration;

namespace Lornetec.Config
{
    /// <summary>
    /// <para>
    /// This class performs checks to ensure that configuration is valid and to ensure
    /// that the configuration for an application has been migrated to the correct version.
    /// </para>
    /// </summary>
    public static class ConfigValidation
    {
        public const string ParamSchemaErrorsAsWarns = "--configSchemaErrorsAsWarns";

        private static readonly ILog Log = LogManager.GetLogger(typeof(ConfigValidation));

        /// <summary>
        /// Set by passing the argument on the command line; only its presence is tested, not its
        /// value.
        /// </summary>
        public static bool SchemaErrorsAsWarns =>
            CmdLineArgsProvider.ArgByName(ParamSchemaErrorsAsWarns) != null;

        internal static void CheckVersion(ConfigLoader loader, int? version, bool anyProviderLoaded)
        {
            // Version is not required or not specified
            if (!version.HasValue || !anyProviderLoaded)
                return;

            // A missing or non-numeric version becomes 0, which never equals a required version.
            int loadedVersion = loader.GetByKey("version").ToInt(0);

            // Version does not match
            if (loadedVersion != version.Value)
                throw new InvalidOperationException(
                    $"Loaded configuration version is v{loadedVersion} but expected v{version}.");

            ConfigLoadReport.Append($"Loaded configuration version is v{loadedVersion}.");
        }

        // Loads the configuration JSON and validates it against a supplied schema.
        // The schema will be loaded from <application-name>.schema.json in the 
        // application's assembly path.
        public static void ValidateSchema()
        {
            // 1. Load schema
            var entryAssemblyPath = (FilePath)Assembly.GetEntryAssembly().Location;
            var entryAssemblyName = entryAssemblyPath.Name.WithoutExt;
            var schemaPath = entryAssemblyPath.Parent / (entryAssemblyName + ".schema.json");
            // A missing schema file only logs a warning, so validation is opt-in per program.
            if (!File.Exists((string)schemaPath))
            {
                Log.Warn($"Skipping schema validation as schema file does not exist: {schemaPath}");
                return;
            }

            // Result blocks on the asynchronous load; the file path is passed so relative
            // references resolve against it.
            JsonSchema schema = JsonSchema.FromJsonAsync(File.ReadAllText((string)schemaPath), (string)schemaPath).Result;

            // 2. Load the config JSON.
            var cfgLdr = IocContainer.Instance.Get<ConfigLoader>();

            // 3. Validate.
            // JSON validation errors (if any)
            ICollection<ValidationError> validationErrs = new JsonSchemaValidator()
                .Validate(cfgLdr.Json, schema);
            // An empty error list means the JSON passed validation.
            if (validationErrs.Count == 0)
            {
                Log.Info($"Configuration passed schema validation: {schemaPath}");
                return;
            }

            // Moan appropriately.
            var errsStr = validationErrs
                .Select(err => $"[{err}]")
                .StringJoin(", ");
            var msg = $"Configuration errors found during schema validation: {errsStr}";
            // Errors are only logged when the argument is present and throw when it is absent.
            if (!SchemaErrorsAsWarns)
                throw new ConfigurationErrorsException(msg);
            
            Log.Warn(msg);
        }
    }
}
