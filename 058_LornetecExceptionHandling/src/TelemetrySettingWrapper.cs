/*
 * Assigns a new value to a boolean, string, integer or enum setting, then publishes a record of
 * the setting's key with its old and new values as text. Each overload reads the current value,
 * assigns the new one, builds the record and sends it through the shared TrackInsightsPubSub
 * instance, in that order.
 */
using Lornetec.Settings;

namespace Lornetec.ExceptionHandling
{
    public static class TelemetrySettingWrapper
    {
        public static void SetAndLogSettingChange(this BooleanSetting setting, bool newValue)
        {
            // Read before the assignment so the record shows the pre-change value; it stays a bool
            // until ToString, e.g. "True" to "False".
            var oldAsString = setting.Value;
            setting.Value = newValue;
            var loggingDto = LoggingDtoBuilder.BuildForSettingChange(setting.Key, oldAsString.ToString(), newValue.ToString());
            TrackInsightsPubSub.Instance.TrackCustomRequest(loggingDto);
        }

        public static void SetAndLogSettingChange(this StringSetting setting, string newValue)
        {
            var oldValue = setting.Value;
            setting.Value = newValue;
            // Strings go into the record unconverted, exactly as stored.
            var loggingDto = LoggingDtoBuilder.BuildForSettingChange(setting.Key, oldValue, newValue);
            TrackInsightsPubSub.Instance.TrackCustomRequest(loggingDto);
        }

        public static void SetAndLogSettingChange(this IntegerSetting setting, int newValue)
        {
            var oldAsString = setting.Value;
            setting.Value = newValue;
            var loggingDto = LoggingDtoBuilder.BuildForSettingChange(setting.Key, oldAsString.ToString(), newValue.ToString());
            TrackInsightsPubSub.Instance.TrackCustomRequest(loggingDto);
        }

        public static void SetAndLogSettingChange<TEnum>(this EnumSetting<TEnum> setting, TEnum newValue)
            where TEnum : struct, System.IConvertible
        {
            var oldAsString = setting.Value;
            setting.Value = newValue;
            // Built only after the setter returns, so a setter that throws sends no record.
            var loggingDto = LoggingDtoBuilder.BuildForSettingChange(setting.Key, oldAsString.ToString(), newValue.ToString());
            TrackInsightsPubSub.Instance.TrackCustomRequest(loggingDto);
        }
    }
}
