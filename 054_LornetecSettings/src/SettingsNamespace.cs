using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;

namespace Lornetec.Settings {
    /// <summary>
    /// Groups typed settings under one key namespace. A key may belong to only one kind of setting,
    /// and each setting object is created once per key and then shared by later calls.
    /// </summary>
    public class SettingsNamespace {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly string keyNamespace;
        private readonly ISettingsBackend backend;
        private readonly ConcurrentDictionary<string, BooleanSetting> booleanSettings;
        private readonly ConcurrentDictionary<string, IntegerSetting> integerSettings;
        private readonly ConcurrentDictionary<string, StringSetting> stringSettings;
        private readonly ConcurrentDictionary<string, EnumSetting> enumSettings;

        /// <summary>
        /// Logs a warning exactly once per (settingNamespace, key) pair when a mutable setting
        /// write is suppressed because an active <c>--settings-override</c> claims the same key.
        /// Callers throttle the per-write log by using this helper rather than logging directly.
        /// </summary>
        internal static void WarnIfWriteSuppressedByOverride(string settingNamespace, string key) {
            // Only writes blocked by an override are logged. Writes blocked by a read-only backend
            // value or a tier the user cannot write return without any message.
            if (!SettingsOverrideProvider.HasOverride(settingNamespace, key)) {
                return;
            }

            // The warning goes out only when MarkWriteSuppressed reports the pair as newly marked.
            // This keeps repeated writes from flooding the log.
            if (SettingsOverrideProvider.MarkWriteSuppressed(settingNamespace, key)) {
                Log.Warn($"Write to setting '{settingNamespace}\\{key}' suppressed by " +
                         $"active --settings-override; value left unchanged.");
            }
        }

        public string KeyNamespace => keyNamespace;

        public SettingsNamespace(string keyNamespace) : this(keyNamespace, SettingsBackendFactory.Current) {
        }

        internal SettingsNamespace(string keyNamespace, ISettingsBackend backend) {
            booleanSettings = new ConcurrentDictionary<string, BooleanSetting>();
            integerSettings = new ConcurrentDictionary<string, IntegerSetting>();
            stringSettings = new ConcurrentDictionary<string, StringSetting>();
            enumSettings = new ConcurrentDictionary<string, EnumSetting>();

            this.keyNamespace = keyNamespace;
            this.backend = backend;
        }

        /// <summary>
        /// Enum values are exported as their name strings, not as enum objects. Values come from
        /// each setting's Value getter, so active overrides are included.
        /// </summary>
        public IDictionary<string, object> Export() {
            IEnumerable<KeyValuePair<string, object>> boolSettings =
                booleanSettings.Select(
                    pair => new KeyValuePair<string, object>(pair.Key, pair.Value.Value));
            IEnumerable<KeyValuePair<string, object>> intSettings =
                integerSettings.Select(
                    pair => new KeyValuePair<string, object>(pair.Key, pair.Value.Value));
            IEnumerable<KeyValuePair<string, object>> enumSettings =
                this.enumSettings.Select(
                    pair => new KeyValuePair<string, object>(pair.Key, GetEnumSettingValueOrNull(pair)));
            IEnumerable<KeyValuePair<string, object>> stringSettings =
                this.stringSettings.Select(
                    pair => new KeyValuePair<string, object>(pair.Key, pair.Value.Value));

            // The per-kind asserts in Bool, LoadInt, LoadString and Enum keep a key to one kind,
            // so the four sources should not share keys.
            var export = new Dictionary<string, object>();
            export.AddRange(boolSettings);
            export.AddRange(intSettings);
            export.AddRange(enumSettings);
            export.AddRange(stringSettings);

            return export;
        }

        /// <summary>
        /// Yields the keys for the subset of settings registered in this namespace that are currently
        /// write-suppressed — either because an active <c>--settings-override</c> claims the key or
        /// because the underlying setting was constructed in read-only mode.
        /// </summary>
        public IEnumerable<string> GetEnforcedKeys() {
            foreach (var pair in booleanSettings) {
                if (pair.Value.IsReadOnly) {
                    yield return pair.Key;
                }
            }

            foreach (var pair in integerSettings) {
                if (pair.Value.IsReadOnly) {
                    yield return pair.Key;
                }
            }

            foreach (var pair in enumSettings) {
                if (pair.Value.IsReadOnly) {
                    yield return pair.Key;
                }
            }

            foreach (var pair in stringSettings) {
                if (pair.Value.IsReadOnly) {
                    yield return pair.Key;
                }
            }
        }

        /// <summary>
        /// Returns null when the setting is null or has no readable Value property. Otherwise it
        /// returns the enum name, for example "Dark" rather than its number.
        /// </summary>
        private static object GetEnumSettingValueOrNull(KeyValuePair<string, EnumSetting> pair) {
            EnumSetting setting = pair.Value;
            if (setting == null) {
                return null;
            }

            // Use reflection to read the typed Value property without knowing TEnum at compile time.
            var valueProperty = setting.GetType().GetProperty("Value");
            return valueProperty?.GetValue(setting)?.ToString();
        }

        public BooleanSetting Bool(string key, bool defaultValue, TierScope tierScope = TierScope.UserOnly) {
            Assert.That(!integerSettings.ContainsKey(key) && !stringSettings.ContainsKey(key) &&
                        !enumSettings.ContainsKey(key),
                        "Key for boolean setting has already been used for a different kind of setting.");

            // GetOrAdd may run the factory more than once under contention, so the backend can be
            // read more than once. Only one instance is stored and returned to every caller.
            BooleanSetting booleanSetting = booleanSettings.GetOrAdd(
                key, a => new BooleanLocalSetting(backend, keyNamespace, key, defaultValue, tierScope));
            Assert.That(booleanSetting != null, "booleanSetting != null");
            // A second registration of the same key with a different default fails here, because
            // the existing instance keeps its first default.
            Assert.That(booleanSetting.DefaultValue == defaultValue,
                        "Boolean setting key appears to have been used more than once.");
            return booleanSetting;
        }

        public IntegerSetting LoadInt(string key, int defaultValue, TierScope tierScope = TierScope.UserOnly) {
            Assert.That(!booleanSettings.ContainsKey(key) && !stringSettings.ContainsKey(key) &&
                        !enumSettings.ContainsKey(key),
                        "Key for integer setting has already been used for a different kind of setting.");

            IntegerSetting integerSetting = integerSettings.GetOrAdd(
                key, a => new IntegerLocalSetting(backend, keyNamespace, key, defaultValue, tierScope));
            Assert.That(integerSetting != null, "integerSetting != null");
            Assert.That(integerSetting.DefaultValue == defaultValue,
                        "Integer setting key appears to have been used more than once.");
            return integerSetting;
        }

        public StringSetting LoadString(string key, string defaultValue, TierScope tierScope = TierScope.UserOnly,
                                        bool persistOnInit = false) {
            Assert.That(!booleanSettings.ContainsKey(key) && !integerSettings.ContainsKey(key) &&
                        !enumSettings.ContainsKey(key),
                        "Key for string setting has already been used for a different kind of setting.");

            // With persistOnInit the stored default is empty when the setting can be written. An
            // unset backend value then reads as empty, and the real default is written through the
            // setter below, so it is saved to the backend.
            StringSetting stringSetting = stringSettings.GetOrAdd(
                key, a => {
                    var created = new StringLocalSetting(
                        backend, keyNamespace, key, persistOnInit ? string.Empty : defaultValue, tierScope);
                    return persistOnInit && (created.IsReadOnly || !tierScope.IsUserWritable())
                        ? new StringLocalSetting(backend, keyNamespace, key, defaultValue, tierScope)
                        : created;
                });

            // This also runs for a setting that already existed, so a stored empty string is
            // replaced with defaultValue.
            if (persistOnInit && string.IsNullOrEmpty(stringSetting.Value)) {
                stringSetting.Value = defaultValue;
            }

            Assert.That(stringSetting != null, "stringSetting != null");
            // With persistOnInit the stored default may be empty, so comparing it with
            // defaultValue would fail. The check is therefore skipped.
            if (!persistOnInit) {
                Assert.That(stringSetting.DefaultValue == defaultValue,
                            "String setting key appears to have been used more than once.");
            }
            return stringSetting;
        }

        public EnumSetting<TEnum> Enum<TEnum>(string key, TEnum defaultValue, TierScope tierScope = TierScope.UserOnly)
            where TEnum : struct, IConvertible {
            Assert.That(!booleanSettings.ContainsKey(key) && !integerSettings.ContainsKey(key)
                        && !stringSettings.ContainsKey(key),
                        "Key for enum setting has already been used for a different kind of setting.");

            EnumSetting enumSetting = enumSettings.GetOrAdd(
                key, a => new EnumLocalSetting<TEnum>(
                    backend, keyNamespace, key, defaultValue, tierScope));

            Assert.That(enumSetting != null, "enumSetting != null");
            // If the key was first registered with another TEnum, this type check fails before the
            // cast below.
            Assert.That(enumSetting is EnumSetting<TEnum>,
                        "Enum setting key appears to have been used more than once.");

            var typedSetting = (EnumSetting<TEnum>)enumSetting;
            // Equals is used because == is not available on an unconstrained struct.
            Assert.That(typedSetting.DefaultValue.Equals(defaultValue),
                        "Enum setting key appears to have been used more than once.");

            return typedSetting;
        }


        #region Settings classes

        private sealed class BooleanLocalSetting : BooleanSetting {
            private readonly ISettingsBackend backend;
            private readonly string settingNamespaceKeyForOverride;
            private readonly string key;
            private readonly TierScope tierScope;
            /// <summary>
            /// Null means the backend had no value or the read failed, so the getter falls back to
            /// defaultValue.
            /// </summary>
            private bool? value;
            private readonly bool defaultValue;
            private readonly bool isReadOnly;
            private readonly object valueLock;

            public BooleanLocalSetting(ISettingsBackend backend, string settingNamespaceKeyForOverride,
                                       string key, bool defaultValue, TierScope tierScope) {
                valueLock = new object();
                this.backend = backend;
                this.settingNamespaceKeyForOverride = settingNamespaceKeyForOverride;
                this.key = key;
                this.defaultValue = defaultValue;
                this.tierScope = tierScope;

                // isReadOnly is only set when the read succeeds. A missing value or a failed read
                // leaves the setting writable.
                try {
                    if (this.backend.TryReadBool(
                            settingNamespaceKeyForOverride, key, tierScope, out bool readValue, out SettingTier readTier)) {
                        value = readValue;
                        isReadOnly = readTier.IsPolicy();
                    }
                } catch (SettingsBackendException ex) {
                    // We don't want the product to fail because it is unable to read a setting
                    // from wherever it's stored; so we just log the problem and then fall back
                    // on the default value defined for this setting object.
                    SettingsNamespace.Log.Warn(
                        $"Falling back to default for '{settingNamespaceKeyForOverride}\\{key}'; " +
                        $"backend read failed at construction.", ex);
                }
            }

            public override TierScope TierScope => tierScope;

            public override bool Value {
                get {
                    // Precedence is: command-line override first, then the backend value, then the
                    // default.
                    if (SettingsOverrideProvider.TryGetBool(
                            settingNamespaceKeyForOverride, key, out bool overrideValue)) {
                        return overrideValue;
                    }

                    return value ?? defaultValue;
                }
                set {
                    // This compares against the backend-held field, not the overridden value.
                    // Assigning the value already stored returns before any suppression warning.
                    if (this.value == value) {
                        return;
                    }

                    // The check runs outside the lock. Blocked writes never touch the field or the
                    // backend.
                    if (IsReadOnly || !tierScope.IsUserWritable()) {
                        WarnIfWriteSuppressedByOverride(settingNamespaceKeyForOverride, key);
                        return;
                    }

                    // The field update and the backend write happen under one lock, so concurrent
                    // setters write to the backend in the same order the field changes.
                    lock (valueLock) {
                        this.value = value;
                        backend.WriteBool(settingNamespaceKeyForOverride, key, value);
                    }
                }
            }

            public override bool DefaultValue => defaultValue;

            /// <summary>
            /// Override status is checked on every call, so a setting becomes read-only whenever an
            /// override exists for its key.
            /// </summary>
            public override bool IsReadOnly =>
                isReadOnly || SettingsOverrideProvider.HasOverride(settingNamespaceKeyForOverride, key);

            public override string Key => key;
        }

        private sealed class IntegerLocalSetting : IntegerSetting {
            private readonly ISettingsBackend backend;
            private readonly string settingNamespaceKeyForOverride;
            private readonly string key;
            private readonly TierScope tierScope;
            private int? value;
            private readonly int defaultValue;
            private readonly bool isReadOnly;
            private readonly object valueLock;

            public IntegerLocalSetting(ISettingsBackend backend, string settingNamespaceKeyForOverride,
                                       string key, int defaultValue, TierScope tierScope) {
                valueLock = new object();
                this.backend = backend;
                this.settingNamespaceKeyForOverride = settingNamespaceKeyForOverride;
                this.key = key;
                this.defaultValue = defaultValue;
                this.tierScope = tierScope;

                try {
                    if (this.backend.TryReadInt(
                            settingNamespaceKeyForOverride, key, tierScope, out int readValue, out SettingTier readTier)) {
                        value = readValue;
                        isReadOnly = readTier.IsPolicy();
                    }
                } catch (SettingsBackendException ex) {
                    // We don't want the product to fail because it is unable to read a setting
                    // from wherever it's stored; so we just log the problem and then fall back
                    // on the default value defined for this setting object.
                    SettingsNamespace.Log.Warn(
                        $"Falling back to default for '{settingNamespaceKeyForOverride}\\{key}'; " +
                        $"backend read failed at construction.", ex);
                }
            }

            public override TierScope TierScope => tierScope;

            /// <summary>
            /// Precedence is: command-line override first, then the backend value, then the
            /// default.
            /// </summary>
            public override int Value {
                get {
                    if (SettingsOverrideProvider.TryGetInt(
                            settingNamespaceKeyForOverride, key, out int overrideValue)) {
                        return overrideValue;
                    }

                    return value ?? defaultValue;
                }
                set {
                    // This compares against the backend-held field. When nothing was stored, the
                    // field is null, so assigning a value equal to the default still goes on to
                    // write.
                    if (this.value == value) {
                        return;
                    }

                    if (IsReadOnly || !tierScope.IsUserWritable()) {
                        WarnIfWriteSuppressedByOverride(settingNamespaceKeyForOverride, key);
                        return;
                    }

                    // The field update and the backend write happen under one lock, so concurrent
                    // setters write to the backend in the same order the field changes.
                    lock (valueLock) {
                        this.value = value;
                        backend.WriteInt(settingNamespaceKeyForOverride, key, value);
                    }
                }
            }

            public override int DefaultValue => defaultValue;

            public override bool IsReadOnly =>
                isReadOnly || SettingsOverrideProvider.HasOverride(settingNamespaceKeyForOverride, key);

            public override string Key => key;
        }

        private sealed class StringLocalSetting : StringSetting {
            private readonly ISettingsBackend backend;
            private readonly string settingNamespaceKeyForOverride;
            private readonly string key;
            private readonly TierScope tierScope;
            private readonly string defaultValue;

            private string value;
            private readonly bool isReadOnly;
            private readonly object valueLock;

            public StringLocalSetting(ISettingsBackend backend, string settingNamespaceKeyForOverride,
                                      string key, string defaultValue, TierScope tierScope) {
                valueLock = new object();
                // The assert reports the problem in checked builds. The throw below rejects a null
                // default in every build.
                Assert.That(defaultValue != null, "'null' is an invalid default value for a StringSetting.");
                if (defaultValue == null) {
                    throw new ArgumentNullException(
                        nameof(defaultValue), "'null' is an invalid default value for a StringSetting.");
                }

                this.backend = backend;
                this.settingNamespaceKeyForOverride = settingNamespaceKeyForOverride;
                this.key = key;
                this.defaultValue = defaultValue;
                this.tierScope = tierScope;

                // isReadOnly is only set when the read succeeds. A missing value or a failed read
                // leaves the setting writable.
                try {
                    if (this.backend.TryReadString(
                            settingNamespaceKeyForOverride, key, tierScope, out string readValue, out SettingTier readTier)) {
                        value = readValue;
                        isReadOnly = readTier.IsPolicy();
                    }
                } catch (SettingsBackendException ex) {
                    // We don't want the product to fail because it is unable to read a setting
                    // from wherever it's stored; so we just log the problem and then fall back
                    // on the default value defined for this setting object.
                    SettingsNamespace.Log.Warn(
                        $"Falling back to default for '{settingNamespaceKeyForOverride}\\{key}'; " +
                        $"backend read failed at construction.", ex);
                }
            }

            public override TierScope TierScope => tierScope;

            public override string Value {
                get {
                    if (SettingsOverrideProvider.TryGetString(
                            settingNamespaceKeyForOverride, key, out string overrideValue)) {
                        return overrideValue;
                    }

                    // A null from the backend falls back to defaultValue. With persistOnInit, that
                    // default is the empty string.
                    return value ?? defaultValue;
                }
                set {
                    // This is an ordinal string equality test against the stored field, not
                    // against the overridden value.
                    if (this.value == value) {
                        return;
                    }

                    // Null is rejected only by this assert. A null that passes it in other builds
                    // is still written, unless the write is blocked below.
                    Assert.That(value != null, "Null is an invalid value for a StringSetting.");

                    if (IsReadOnly || !tierScope.IsUserWritable()) {
                        WarnIfWriteSuppressedByOverride(settingNamespaceKeyForOverride, key);
                        return;
                    }

                    // The field update and the backend write happen under one lock, so concurrent
                    // setters write to the backend in the same order the field changes.
                    lock (valueLock) {
                        this.value = value;
                        backend.WriteString(settingNamespaceKeyForOverride, key, value);
                    }
                }
            }

            // When ReadOnly is true, this property will be true if the setting
            // has ever been set, either in the registry or in the INI resource.
            public override bool HasExplicitValue =>
                IsReadOnly || backend.HasExplicitValue(settingNamespaceKeyForOverride, key, tierScope);

            public override string DefaultValue => defaultValue;

            public override bool IsReadOnly =>
                isReadOnly || SettingsOverrideProvider.HasOverride(settingNamespaceKeyForOverride, key);

            public override string Key => key;
        }

        private sealed class EnumLocalSetting<TEnum> : EnumSetting<TEnum> where TEnum : struct, IConvertible {
            /// <summary>
            /// This runs once per closed TEnum type. It rejects structs that are IConvertible but
            /// are not enums.
            /// </summary>
            static EnumLocalSetting() {
                Assert.That(typeof(TEnum).IsSubclassOf(typeof(System.Enum)),
                            "EnumSetting<TEnum> cannot be instantiated with a non-enum type.");
            }

            public EnumLocalSetting(ISettingsBackend backend, string settingNamespaceKeyForOverride,
                                    string key, TEnum defaultValue, TierScope tierScope) {
                // Store enums as strings for readability.
                // Note: enum values should be about as numerous as boolean values, therefore registry
                // storage for enums should be acceptable.
                var stringSetting = new StringLocalSetting(
                    backend, settingNamespaceKeyForOverride,
                    key, defaultValue.ToString(CultureInfo.InvariantCulture), tierScope);
                this.inner = stringSetting;
                this.defaultValue = defaultValue;
            }

            public override Type EnumType => typeof(TEnum);

            private readonly StringLocalSetting inner;
            private readonly TEnum defaultValue;

            public override TierScope TierScope => inner.TierScope;

            public override TEnum Value {
                get {
                    // Parsing ignores case, so "fast" and "FAST" both map to Fast. An unknown name
                    // yields the default rather than an exception.
                    if (!System.Enum.TryParse(inner.Value, true/*ignoreCase*/, out TEnum value)) {
                        // If TryParse fails - that means that this value is no longer valid.
                        // (i.e. the user was using a beta setting and went back to stable).
                        // We'll just return the default then.
                        return this.DefaultValue;
                    }

                    return value;
                }
                // Writes go through the inner string setting, so read-only, tier and override
                // checks apply unchanged.
                set => inner.Value = value.ToString(CultureInfo.InvariantCulture);
            }

            public override TEnum DefaultValue => this.defaultValue;

            public override bool IsReadOnly => inner.IsReadOnly;

            public override bool HasExplicitValue => inner.HasExplicitValue;

            public override string Key => inner.Key;
        }
        #endregion
    }
}
