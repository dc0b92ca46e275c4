// Stand-in for CefSharp's JavaScript binding (the CefSharp packages are not served): the object
// repository takes the objects the code registers under a name, with the name converter and binder
// it is given. Without Chromium no page asks for an object; the repository's page-side members do
// what CefSharp.BindObjectAsync and a call on a bound object would.
using System.Reflection;
using CefSharp.Event;
using CefSharp.JavascriptBinding;
using CefSharp.ModelBinding;

namespace CefSharp
{
    public interface IJavascriptObjectRepository : IDisposable
    {
        IJavascriptNameConverter NameConverter { get; set; }

        event EventHandler<JavascriptBindingEventArgs> ResolveObject;

        event EventHandler<JavascriptBindingCompleteEventArgs> ObjectBoundInJavascript;

        void Register(string name, object objectToBind, bool isAsync = false, BindingOptions options = null);

        void Register(string name, object objectToBind, BindingOptions options);

        bool UnRegister(string name);

        bool IsBound(string name);
    }

    public class BindingOptions
    {
        public static BindingOptions DefaultBinder => new BindingOptions { Binder = new DefaultBinder() };

        public IBinder Binder { get; set; }
    }

    public interface IJavascriptCallback : IDisposable
    {
        bool CanExecute { get; }

        bool IsDisposed { get; }

        Task<JavascriptResponse> ExecuteAsync(params object[] parms);
    }

    public class JavascriptResponse
    {
        public bool Success { get; set; }

        public string Message { get; set; }

        public object Result { get; set; }
    }

    internal sealed class JavascriptObjectRepository : IJavascriptObjectRepository
    {
        private sealed record Registration(object Object, bool IsAsync, BindingOptions Options);

        private readonly Dictionary<string, Registration> objects = new();

        public IJavascriptNameConverter NameConverter { get; set; } = new LegacyCamelCaseJavascriptNameConverter();

        public event EventHandler<JavascriptBindingEventArgs> ResolveObject;

        public event EventHandler<JavascriptBindingCompleteEventArgs> ObjectBoundInJavascript;

        public void Register(string name, object objectToBind, bool isAsync = false, BindingOptions options = null)
        {
            if (objectToBind == null)
            {
                throw new ArgumentNullException(nameof(objectToBind));
            }
            lock (objects)
            {
                if (objects.ContainsKey(name))
                {
                    throw new ArgumentException($"Object already bound with name:{name}", nameof(name));
                }
                objects.Add(name, new Registration(objectToBind, isAsync, options));
            }
        }

        public void Register(string name, object objectToBind, BindingOptions options) => Register(name, objectToBind, true, options);

        public bool UnRegister(string name)
        {
            lock (objects)
            {
                return objects.Remove(name);
            }
        }

        public bool IsBound(string name)
        {
            lock (objects)
            {
                return objects.ContainsKey(name);
            }
        }

        public void Dispose()
        {
            lock (objects)
            {
                objects.Clear();
            }
        }

        // ---- Page side (stand-in only) ----

        /// <summary>
        /// What CefSharp.BindObjectAsync(names) does: each name not yet registered is asked for through
        /// ResolveObject; each name then registered is reported through ObjectBoundInJavascript.
        /// </summary>
        public void BindObjectAsync(params string[] names)
        {
            foreach (var name in names)
            {
                var alreadyBound = IsBound(name);
                if (!alreadyBound)
                {
                    ResolveObject?.Invoke(this, new JavascriptBindingEventArgs(this, name));
                }
                if (IsBound(name))
                {
                    ObjectBoundInJavascript?.Invoke(this, new JavascriptBindingCompleteEventArgs(this, name, alreadyBound, false));
                }
            }
        }

        /// <summary>
        /// What page script does when it calls <paramref name="objectName"/>.<paramref name="jsMethodName"/>(args):
        /// the method is the one whose name the name converter turns into the script name; each argument
        /// goes through the registration's binder when it has one.
        /// </summary>
        public object Invoke(string objectName, string jsMethodName, params object[] args)
        {
            Registration registration;
            lock (objects)
            {
                if (!objects.TryGetValue(objectName, out registration))
                {
                    throw new InvalidOperationException($"{objectName} is not bound");
                }
            }
            var converter = NameConverter ?? new LegacyCamelCaseJavascriptNameConverter();
            var method = registration.Object.GetType()
                .GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.DeclaringType != typeof(object)
                                     && converter.ConvertToJavascript(m) == jsMethodName
                                     && m.GetParameters().Length == args.Length)
                ?? throw new MissingMethodException(registration.Object.GetType().Name, jsMethodName);
            var binder = registration.Options?.Binder;
            var parameters = method.GetParameters();
            var bound = new object[args.Length];
            for (var i = 0; i < args.Length; i++)
            {
                bound[i] = binder != null ? binder.Bind(args[i], parameters[i].ParameterType) : args[i];
            }
            return method.Invoke(registration.Object, bound);
        }
    }
}

namespace CefSharp.Event
{
    public class JavascriptBindingEventArgs : EventArgs
    {
        public JavascriptBindingEventArgs(IJavascriptObjectRepository objectRepository, string name)
        {
            ObjectRepository = objectRepository;
            ObjectName = name;
        }

        public IJavascriptObjectRepository ObjectRepository { get; }

        public string ObjectName { get; }
    }

    public class JavascriptBindingCompleteEventArgs : EventArgs
    {
        public JavascriptBindingCompleteEventArgs(IJavascriptObjectRepository objectRepository, string name, bool alreadyBound, bool isCached)
        {
            ObjectRepository = objectRepository;
            ObjectName = name;
            AlreadyBound = alreadyBound;
            IsCached = isCached;
        }

        public IJavascriptObjectRepository ObjectRepository { get; }

        public string ObjectName { get; }

        public bool AlreadyBound { get; }

        public bool IsCached { get; }
    }
}

namespace CefSharp.JavascriptBinding
{
    public interface IJavascriptNameConverter
    {
        string ConvertToJavascript(MemberInfo memberInfo);

        string ConvertReturnedObjectPropertyAndFieldToNameJavascript(MemberInfo memberInfo);
    }

    /// <summary>First letter lower-cased: Send becomes send, MyURL becomes myURL.</summary>
    public class CamelCaseJavascriptNameConverter : IJavascriptNameConverter
    {
        public string ConvertToJavascript(MemberInfo memberInfo) => ConvertMemberInfoNameToCamelCase(memberInfo);

        public string ConvertReturnedObjectPropertyAndFieldToNameJavascript(MemberInfo memberInfo) => ConvertMemberInfoNameToCamelCase(memberInfo);

        protected virtual string ConvertMemberInfoNameToCamelCase(MemberInfo memberInfo)
        {
            var name = memberInfo.Name;
            if (string.IsNullOrEmpty(name) || char.IsLower(name[0]))
            {
                return name;
            }
            return char.ToLowerInvariant(name[0]) + name.Substring(1);
        }
    }

    /// <summary>The repository's default: members camel-cased, returned objects' members left as declared.</summary>
    public class LegacyCamelCaseJavascriptNameConverter : CamelCaseJavascriptNameConverter
    {
    }
}

namespace CefSharp.ModelBinding
{
    public interface IBinder
    {
        object Bind(object obj, Type modelType);
    }

    /// <summary>
    /// Turns a value from script into the parameter type: values already of the type pass as they are,
    /// enums are taken from their name or number, other convertible values go through Convert.
    /// </summary>
    public class DefaultBinder : IBinder
    {
        public virtual object Bind(object obj, Type modelType)
        {
            if (obj == null)
            {
                return modelType.IsValueType && Nullable.GetUnderlyingType(modelType) == null ? Activator.CreateInstance(modelType) : null;
            }
            var target = Nullable.GetUnderlyingType(modelType) ?? modelType;
            if (target.IsInstanceOfType(obj))
            {
                return obj;
            }
            if (target.IsEnum)
            {
                return obj is string s ? Enum.Parse(target, s, ignoreCase: true) : Enum.ToObject(target, obj);
            }
            return Convert.ChangeType(obj, target, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}

namespace CefSharp.Web
{
    /// <summary>A string that is already JSON: passed to script as the value it encodes, not as a string.</summary>
    public class JsonString
    {
        public JsonString(string json)
        {
            Json = json;
        }

        public string Json { get; }

        public override string ToString() => Json;
    }
}
