using System.Collections.Generic;
using System.Text;
using Lornetec.Licensing;
using Lornetec.Licensing.Validation;
using Lornetec.Sweeper.Types.Storage;
using Lornetec.Sweeper.Types.Transport;
using Lornetec.Settings;
using Newtonsoft.Json;

namespace Lornetec.Sweeper.UI.Shell.Settings
{
    /// <summary>
    /// Flatten Clean's settings storage into the dictionary SettingsRedactor.Redact
    /// expects so a support settings-export can redact what it exports.
    /// The profile subtree is exported raw here, masking follows the
    /// redactor.
    /// </summary>
    internal static class CleanShellSettingsExporter
    {
        // The per-profile subtree lives under Clean\Profiles\{profileId}.
        private const string ProfilesPath = "Clean\\Profiles";

        /// <summary>
        /// Namespaces with the same path are merged in this order, so a later namespace wins on a
        /// shared key.
        /// </summary>
        private static IEnumerable<(string Path, SettingsNamespace Namespace)> Namespaces()
        {
            // Two namespaces share the Clean\Activation path; Merge combines them.
            yield return ("Clean", SweeperLicensingSettings.Namespace);
            // This and the next entry share the Activation path; on a duplicate key, the
            // registry's activation value overwrites the activation settings value.
            yield return ("Clean\\Activation", SweeperActivationSettings.Namespace);
            yield return ("Clean\\Activation", SweeperSettingsRegistry.ActivationNamespace);
            yield return ("Clean\\Reporting", ReportingSettings.Namespace);
            yield return ("Clean\\Export", ExportSettings.Namespace);
            yield return ("Clean\\Listener", ListenerSettings.Namespace);
            yield return ("Clean\\Feature", CleanMipSettings.Namespace);
            yield return ("Clean\\Internal", SweeperSettingsRegistry.InternalNamespace);
            yield return ("Clean\\iManage", SweeperImanageSettings.Namespace);
            yield return ("Clean\\NetDocuments", SweeperNetDocsSettings.Namespace);
            yield return ("Clean\\SharePoint", SweeperSharePointSettings.Namespace);
            yield return ("Clean\\Quaritra", SweeperQuaritraSettings.Namespace);
        }

        /// <summary>
        /// Builds a flat path -> dictionary-of-key/value map across the Clean namespaces
        /// and the profiles subtree for the redactor.
        /// </summary>
        public static IDictionary<string, object> BuildSettingsDictionary()
        {
            // Keys are top-level paths; values are per-namespace key/value dictionaries.
            var dictionary = new Dictionary<string, object>();
            foreach (var (path, ns) in Namespaces())
            {
                // Merge keeps the first dictionary it receives for a path and writes later keys
                // into it, so an exported dictionary may be changed in place.
                Merge(dictionary, path, ns.Export());
            }

            // Profiles are merged last, so they would overwrite any namespace that used the same
            // path.
            Merge(dictionary, ProfilesPath, ProfileRegistry.Export());
            return dictionary;
        }

        /// <summary>
        /// Adds values to an existing path bucket (creating it when absent), since more than one
        /// namespace maps to the same top-level path. Plain last-write overwrite per key.
        /// </summary>
        private static void Merge(
            IDictionary<string, object> sink,
            string path,
            IDictionary<string, object> values)
        {
            // A value at the path that is not a dictionary is replaced outright rather than
            // merged.
            if (sink.TryGetValue(path, out var existing) && existing is IDictionary<string, object> current)
            {
                foreach (var pair in values)
                {
                    current[pair.Key] = pair.Value;
                }
            }
            else
            {
                sink[path] = values;
            }
        }

        /// <summary>
        /// Collects the enforced keys across the namespaces AND the profiles subtree.
        /// </summary>
        private static List<string> CollectEnforcedKeys()
        {
            // Walks the same Namespaces list as the dictionary build, so both views cover the same
            // paths.
            var qualified = new List<string>();
            foreach (var (path, ns) in Namespaces())
            {
                AppendQualified(qualified, path, ns.GetEnforcedKeys());
            }

            AppendQualified(qualified, ProfilesPath, ProfileRegistry.GetEnforcedKeysForExport());
            return qualified;
        }

        /// <summary>
        /// Duplicates are kept: two namespaces sharing a path can yield the same qualified key
        /// twice.
        /// </summary>
        private static void AppendQualified(List<string> sink, string path, IEnumerable<string> keys)
        {
            foreach (var key in keys)
            {
                // Join the path + bare key into <path>\<key>.
                sink.Add(path + "\\" + key);
            }
        }

        /// <summary>
        /// Serialises the redacted settings dictionary, preceded by the licence product name
        /// ("unknown" when no licence is given), as indented UTF-8 JSON bytes.
        /// </summary>
        public static byte[] SerializeToBytes(LicenseSnapshot? licence = null)
        {
            // A null licence, or one with a null Product, gives "unknown".
            var product = licence?.Product ?? "unknown";
            var export = new Dictionary<string, object>
            {
                ["LicenseProductName"] = product
            };
            // Redacted entries are copied after the product name, so a redacted path named
            // "LicenseProductName" would replace it.
            foreach (var pair in SettingsRedactor.Redact(BuildSettingsDictionary()))
            {
                export[pair.Key] = pair.Value;
            }

            // Enforced keys are emitted as <qualifiedPath>\<settingKey>, omitted when empty.
            var enforced = CollectEnforcedKeys();
            // With no enforced keys the "Enforced" property is left out rather than written as an
            // empty array.
            if (enforced.Count > 0)
            {
                // Each entry reads like "Clean\\Reporting\\SendStatistics".
                export["Enforced"] = enforced;
            }

            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(export, Formatting.Indented));
        }
    }
}
