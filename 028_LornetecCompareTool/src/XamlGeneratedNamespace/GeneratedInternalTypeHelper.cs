/*
 * Supplies WPF markup loading with reflection helpers that run inside this assembly, so XAML can
 * create objects, read and write properties, attach events and build handler delegates even where
 * members are non-public. Each override forwards directly to the matching reflection call, passing
 * along the given culture where that call accepts one.
 */
#pragma warning disable CA1416, CS1591

#pragma warning disable CA1069
#pragma warning disable CA1822
#pragma warning disable CA1852
#pragma warning disable CA2208
#pragma warning disable RCS1223

namespace XamlGeneratedNamespace {

    /// <summary>
    /// GeneratedInternalTypeHelper
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.11.0")]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::System.Diagnostics.DebuggerNonUserCode]
    public sealed class GeneratedInternalTypeHelper : System.Windows.Markup.InternalTypeHelper {
        
        /// <summary>
        /// The flags include NonPublic, so a type with only an internal or private parameterless
        /// constructor can still be created; the null argument array selects the parameterless
        /// constructor.
        /// </summary>
        protected override object CreateInstance(global::System.Type type, global::System.Globalization.CultureInfo culture) {
            return global::System.Activator.CreateInstance(type, ((global::System.Reflection.BindingFlags.CreateInstance | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic)), null, null, culture);
        }
        
        /// <summary>
        /// Default flags with null binder and index arguments read a non-indexed property.
        /// </summary>
        protected override object GetPropertyValue(global::System.Reflection.PropertyInfo propertyInfo, object target, global::System.Globalization.CultureInfo culture) {
            return propertyInfo.GetValue(target, global::System.Reflection.BindingFlags.Default, null, null, culture);
        }
        
        /// <summary>
        /// Same pattern as the getter: writes a non-indexed property with no custom binder.
        /// </summary>
        protected override void SetPropertyValue(global::System.Reflection.PropertyInfo propertyInfo, object target, object value, global::System.Globalization.CultureInfo culture) {
            propertyInfo.SetValue(target, value, global::System.Reflection.BindingFlags.Default, null, null, culture);
        }
        
        /// <summary>
        /// Invokes a non-public instance method named _CreateDelegate on the target with the
        /// delegate type and handler name; if the target's type lacks it, InvokeMember throws
        /// MissingMethodException.
        /// </summary>
        protected override global::System.Delegate CreateDelegate(global::System.Type delegateType, object target, string handler) {
            return ((global::System.Delegate)(target.GetType().InvokeMember("_CreateDelegate", (global::System.Reflection.BindingFlags.NonPublic | (global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.InvokeMethod)), null, target, new object[] {
                        delegateType,
                        handler})));
        }
        
        /// <summary>
        /// Subscribes the handler through the event's add accessor on the target.
        /// </summary>
        protected override void AddEventHandler(global::System.Reflection.EventInfo eventInfo, object target, global::System.Delegate handler) {
            eventInfo.AddEventHandler(target, handler);
        }
    }
}
