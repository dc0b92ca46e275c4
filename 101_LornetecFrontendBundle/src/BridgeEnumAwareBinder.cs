/*
 * Binds bridge values for CefSharp with special handling for enums. The raw value is wrapped in
 * double quotes and parsed as a JSON string into the enum type through
 * JsonConvert.DeserializeObject. Every other type goes to the default binder.
 */
using System;
using System.Reflection;
using CefSharp.ModelBinding;
using Newtonsoft.Json;

namespace Lornetec.FrontendBundle
{
    public class BridgeEnumAwareBinder : IBinder
    {
        readonly DefaultBinder _defaultBinder;
        readonly JsonSerializerSettings _settings;
        static readonly MethodInfo _method;

        public object Bind(object obj, Type type)
        {
            if (type.IsEnum)
            {
                return _method.Invoke(null, new object[] { $"\"{obj}\"", type, _settings });
            }

            return _defaultBinder.Bind(obj, type);
        }

        static BridgeEnumAwareBinder()
        {
            _method = typeof(JsonConvert).GetMethod("DeserializeObject",
                new[] { typeof(string), typeof(Type), typeof(JsonSerializerSettings) });
        }
    }
}
