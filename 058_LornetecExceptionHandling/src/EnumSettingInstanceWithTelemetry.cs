using System;
using System.Collections.Generic;
using Lornetec.Settings;

namespace Lornetec.ExceptionHandling;

// ReSharper disable once InconsistentNaming
/// <summary>
/// Decorator implementation for telemetry tracking - takes just one value from a given enum class
/// The instance of this class can be use for all items within a specific enum class to ensure
/// code simplicity
/// </summary>
public sealed class EnumSettingInstanceWithTelemetry<TEnum>
    : EnumSetting<TEnum>
    where TEnum : struct, IConvertible
{
    /// <summary>
    /// All reads and writes go through this wrapped setting; this class holds no value of its own.
    /// </summary>
    private readonly EnumSetting<TEnum> _setting;

    public EnumSettingInstanceWithTelemetry(EnumSetting<TEnum> setting)
    {
        _setting = setting ?? throw new ArgumentNullException(nameof(setting));
    }

    public override Type EnumType
    {
        get { return _setting.EnumType; }
    }

    public override TEnum Value
    {
        get { return _setting.Value; }
        set
        {
            // Captured before the write so the reported change carries both the old and the new
            // value.
            var oldValue = _setting.Value;
            // An unchanged value returns here, so setting the same value twice sends no usage
            // event.
            if (EqualityComparer<TEnum>.Default.Equals(oldValue, value))
            {
                return;
            }
            // A read-only setting returns without writing or reporting, so callers see no error.
            if (_setting.IsReadOnly)
            {
                return; // Silently ignore - behave as if it worked (for compatibility with config JSON readers)
            }
            _setting.Value = value;

            // A null ToString result is sent as an empty string, so the event always has both
            // values.
            LoggingDto loggingDto = LoggingDtoBuilder.BuildForSettingChange(_setting.Key, oldValue.ToString() ?? "", value.ToString() ?? "");
            TrackInsightsPubSub.Instance.TrackCustomRequest(loggingDto);
        }
    }

    /// <summary>
    /// Writes through the same setting as Value but sends no usage event.
    /// </summary>
    public void SetValueWithoutTelemetry(TEnum value)
    {
        // Skips only when the value is equal and already explicit. An equal value that comes only
        // from the default is still written, which makes it explicit.
        if (_setting.Value.Equals(value) && _setting.HasExplicitValue)
        {
            return; // Don't change the config
        }
        _setting.Value = value;
    }

    public override TEnum DefaultValue
    {
        get { return _setting.DefaultValue; }
    }

    public override bool IsReadOnly
    {
        get { return _setting.IsReadOnly; }
    }

    public override bool HasExplicitValue
    {
        get { return _setting.HasExplicitValue; }
    }

    public override string Key
    {
        get { return _setting.Key; }
    }

    public override TierScope TierScope
    {
        get { return _setting.TierScope; }
    }
}
