/*
 * Wraps a settings namespace so that each setting it creates comes back inside a telemetry wrapper
 * type; the string, boolean and integer wrappers are defined here. TelemetrySettingsNamespace
 * passes creation, export and enforced-key queries on to an inner SettingsNamespace. Each wrapper
 * passes reads and metadata on to the wrapped setting and adds tracking only on writes: the Value
 * setter publishes a setting-change event only when it actually stores a different value.
 * SetValueWithoutTelemetry performs the write without the event.
 */
namespace Lornetec.ExceptionHandling
{
  using Lornetec.Settings;

  public sealed class TelemetrySettingsNamespace
  {
    public string KeyNamespace { get;}
    public TelemetrySettingsNamespace(string keyNamespace)
    {
      m_settingsNamespace = new SettingsNamespace(keyNamespace);
      KeyNamespace = keyNamespace;
    }

    public System.Collections.Generic.IDictionary<string, object> Export() => m_settingsNamespace.Export();
    public System.Collections.Generic.IEnumerable<string> GetEnforcedKeys() => m_settingsNamespace.GetEnforcedKeys();


    /// <summary>
    /// Each call creates a new wrapper around a setting from the inner namespace; when tierScope is
    /// omitted, it is the enum's default value.
    /// </summary>
    public BooleanSettingInstanceWithTelemetry Bool(string key, bool defaultValue, TierScope tierScope = default) =>
      new BooleanSettingInstanceWithTelemetry(m_settingsNamespace.Bool(key, defaultValue, tierScope));

    public IntegerSettingInstanceWithTelemetry LoadInt(string key, int defaultValue, TierScope tierScope = default) =>
      new IntegerSettingInstanceWithTelemetry(m_settingsNamespace.LoadInt(key, defaultValue, tierScope));

    public StringSettingInstanceWithTelemetry LoadString(string key, string defaultValue, TierScope tierScope = default) =>
      new StringSettingInstanceWithTelemetry(m_settingsNamespace.LoadString(key, defaultValue, tierScope, false));

    public EnumSettingInstanceWithTelemetry<TEnum> Enum<TEnum>(string key, TEnum defaultValue, TierScope tierScope = default) where TEnum : struct, System.IConvertible =>
      new EnumSettingInstanceWithTelemetry<TEnum>(m_settingsNamespace.Enum(key, defaultValue, tierScope));

    private readonly SettingsNamespace m_settingsNamespace;
  }

  public sealed class StringSettingInstanceWithTelemetry : StringSetting
  {
    public StringSettingInstanceWithTelemetry(StringSetting setting) => m_setting = setting;
    public override string Value
    {
      get => m_setting.Value;
      // Order matters: an equal value returns first, then a read-only setting is left unchanged
      // without any error, so no event is published for a write that stores nothing. The old value
      // is read before the write so the event carries both values; changing "a" to "b" publishes a
      // change for this key from "a" to "b".
      set
      {
        string oldValue = m_setting.Value;
        // String == compares by value, so null to null counts as unchanged.
        if (oldValue == value) return;
        if (m_setting.IsReadOnly) return;

        m_setting.Value = value;

        LoggingDto newDto = LoggingDtoBuilder.BuildForSettingChange(m_setting.Key, oldValue, value);
        TrackInsightsPubSub.Instance.TrackCustomRequest(newDto);
      }
    }

    /// <summary>
    /// Skips equal values but, unlike the Value setter, does not check IsReadOnly; the assignment
    /// goes to the wrapped setting's own setter.
    /// </summary>
    public void SetValueWithoutTelemetry(string value)
    {
      if (m_setting.Value == value) return;

      m_setting.Value = value;
    }

    /// <summary>
    /// Metadata is passed through so the wrapper reports the same key, default, tier scope and
    /// read-only state as the wrapped setting.
    /// </summary>
    public override string DefaultValue => m_setting.DefaultValue;
    public override bool IsReadOnly => m_setting.IsReadOnly;
    public override bool HasExplicitValue => m_setting.HasExplicitValue;
    public override string Key => m_setting.Key;
    public override TierScope TierScope => m_setting.TierScope;

    private readonly StringSetting m_setting;
  }

  public sealed class BooleanSettingInstanceWithTelemetry : BooleanSetting
  {
    public BooleanSettingInstanceWithTelemetry(BooleanSetting setting) => m_setting = setting;

    public override bool Value
    {
      get => m_setting.Value;
      set
      {
        bool oldValue = m_setting.Value;
        if (oldValue == value) return;
        if (m_setting.IsReadOnly) return;

        m_setting.Value = value;

        // The event carries bool.ToString text, so a change reads as "False" to "True".
        LoggingDto newDto = LoggingDtoBuilder.BuildForSettingChange(m_setting.Key, oldValue.ToString(), value.ToString());
        TrackInsightsPubSub.Instance.TrackCustomRequest(newDto);
      }
    }
    
    public void SetValueWithoutTelemetry(bool value)
    {
      if (m_setting.Value == value) return;

      m_setting.Value = value;
    }

    public override bool DefaultValue => m_setting.DefaultValue;
    public override bool IsReadOnly => m_setting.IsReadOnly;
    public override string Key => m_setting.Key;
    public override TierScope TierScope => m_setting.TierScope;

    private readonly BooleanSetting m_setting;
  }

  public sealed class IntegerSettingInstanceWithTelemetry : IntegerSetting
  {
    public IntegerSettingInstanceWithTelemetry(IntegerSetting setting) => m_setting = setting;

    public override int Value
    {
      get => m_setting.Value;
      set
      {
        int oldValue = m_setting.Value;
        if (oldValue == value) return;
        if (m_setting.IsReadOnly) return;

        m_setting.Value = value;

        // Invariant culture keeps a number such as -1200 in the same text form whatever the
        // machine's culture is.
        LoggingDto newDto = LoggingDtoBuilder.BuildForSettingChange(
                                                                    m_setting.Key,
                                                                    oldValue.ToString(System.Globalization.CultureInfo.InvariantCulture),
                                                                    value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        TrackInsightsPubSub.Instance.TrackCustomRequest(newDto);
      }
    }

    /// <summary>
    /// Same rule as the other SetValueWithoutTelemetry methods: equal values are skipped and
    /// IsReadOnly is not checked.
    /// </summary>
    public void SetValueWithoutTelemetry(int value)
    {
      if (m_setting.Value == value) return;

      m_setting.Value = value;
    }

    public override int DefaultValue => m_setting.DefaultValue;
    public override bool IsReadOnly => m_setting.IsReadOnly;
    public override string Key => m_setting.Key;
    public override TierScope TierScope => m_setting.TierScope;

    private readonly IntegerSetting m_setting;
  }
}
