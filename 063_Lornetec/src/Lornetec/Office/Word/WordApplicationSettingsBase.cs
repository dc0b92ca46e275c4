/*
 * Base for the settings groups: it reads and writes COM properties by name through a
 * DispatchHelper that is created and disposed for each single property access. Set logs three
 * exception types and continues, so one failing property does not stop the rest. The Get overload
 * without a default lets every error propagate, while the overload with a default falls back only
 * when the property is absent.
 */
using System.Reflection;
using Lornetec.COM;
using log4net;

namespace Lornetec.Office.Word;

internal abstract class WordApplicationSettingsBase<T>
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(WordApplicationSettingsBase<T>));
    public abstract void ApplyTo(T application);

    /// <summary>
    /// False unless a subclass sets it; WordApplicationSettings combines it with the caller's flag
    /// to decide between rethrowing and logging.
    /// </summary>
    public bool FailOnError { get; protected set; }

    protected static void Set<TU, TV>(TU app, string property, TV value)
    {
        try {
            using var helper = new DispatchHelper<TU>(app);
            helper.SetProperty(property, value);
        } catch (AccessViolationException) {
            Log.Error("AccessViolationException setting WordApplication property: " + property);
        } catch (TargetInvocationException e) {
            // The inner exception carries the error raised by the COM property itself, so only its
            // message is logged.
            Log.Error("TargetInvocationException setting WordApplication property: " + property + "\nInner exception: " + e.InnerException?.Message);
        } catch (UnauthorizedAccessException) {
            Log.Error("UnauthorizedAccessException setting WordApplication property: " + property);
        }
    }

    protected static TV Get<TU, TV>(TU app, string property)
    {
        Log.Debug("Retrieving property on WordApplication: " + property);

        using var helper = new DispatchHelper<TU>(app);
        return helper.GetProperty<TV>(property);
    }

    protected static TV Get<TU, TV>(TU app, string property, TV defaultValue)
    {
        Log.Debug($"Retrieving property on WordApplication: {property} (default: {defaultValue})");

        using var helper = new DispatchHelper<TU>(app);
        // Only a missing property falls back to the default; a property that exists but fails to
        // read still throws.
        if (helper.HasProperty(property))
            return helper.GetProperty<TV>(property);

        Log.Info($"Property does not exist on WordApplication: {property}. Using default: {defaultValue}");
        return defaultValue;
    }
}
