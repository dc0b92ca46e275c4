using System.Globalization;
using System.Reflection;
using log4net;

namespace Lornetec.Settings;

public static class RegistrySettingsHelper
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(RegistrySettingsHelper));

    /// <summary>
    /// Copies each stored value into the public static field of the same name on target; keys in
    /// keysToSkip, unknown names and bindings without a writable Value are skipped silently.
    /// </summary>
    public static void SetValuesFromDictionary(
        Type target,
        IDictionary<string, object> values,
        string[] keysToSkip
    )
    {
        foreach (
            KeyValuePair<string, object> pair in values.Where(pair => !keysToSkip.Contains(pair.Key))
        )
        {
            var settingField = target.GetField(
                pair.Key,
                System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public
            );

            if (settingField == null)
            {
                continue;
            }

            // Dang it! The FieldInfo.GetValue uses the object param to get the backing variable of a class instance, not a Type
            var settingType = settingField.GetValue(null);

            // Check if the static property is valid - then we know the class in question exposes a SettablePropertyBinding<T>
            PropertyInfo? valueProp = settingField.FieldType.GetProperty(
                nameof(SettablePropertyBinding<>.Value)
            );
            if (valueProp == null || !valueProp.CanWrite)
            {
                continue;
            }

            Type type = valueProp.PropertyType;

            // Enums are parsed from their string form; other types convert with the invariant
            // culture so stored numbers read the same under any locale. A value that cannot
            // convert throws and stops the remaining keys.
            object converted = type.IsEnum
                ? Enum.Parse(type, pair.Value.ToString()!)
                : Convert.ChangeType(pair.Value, type, CultureInfo.InvariantCulture);

            valueProp.SetValue(settingType, converted);
        }
    }

    /// <summary>
    /// Gets a generated dictionary of all READ_ONLY static key/value setting pairs.
    /// </summary>
    /// <param name="target">The class type to use when querying</param>
    /// <returns>A dictionary of all READ_ONLY static key/value setting pairs</returns>
    public static IDictionary<string, object> GetReadOnlySettings(Type target)
    {
        var result = new Dictionary<string, object>();

        foreach (
            System.Reflection.FieldInfo settingField in target.GetFields(
                System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public
            )
        )
        {
            // Assumes every public static field is non-null, since its IsReadOnly property is read
            // from this instance.
            var settingType = settingField.GetValue(null)!;

            PropertyInfo? isReadOnlyProp = settingField.FieldType.GetProperty(
                nameof(ISettingsBinding.IsReadOnly)
            );
            if (isReadOnlyProp is null || !(bool)isReadOnlyProp.GetValue(settingType)!)
            {
                continue;
            }

            PropertyInfo? keyProp = settingField.FieldType.GetProperty(
                nameof(ISettingsBinding.Key)
            );
            PropertyInfo? valueProp = settingField.FieldType.GetProperty(
                nameof(SettablePropertyBinding<>.Value)
            );
            if (keyProp is null || valueProp is null)
            {
                continue;
            }

            string k = keyProp.GetValue(settingType)!.ToString()!;
            object v = valueProp.GetValue(settingType)!;

            result[k] = v;
        }

        return result;
    }
}
