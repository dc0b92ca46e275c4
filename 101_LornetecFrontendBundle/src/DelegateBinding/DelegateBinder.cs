/*
 * Fills each public field of a delegate type in this assembly's manifest module with a delegate of
 * that same type, bound to a method found by token arithmetic.
 */
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Reflection.Emit;

namespace DelegateBinding
{
    internal class DelegateBinder
    {
        internal delegate void ObjectAction(object o);

        internal static Module manifestModule;

        internal static void BindDelegates(int typemdt)
        {
            System.Type type = manifestModule.ResolveType(0x02000000 + typemdt);
            foreach (FieldInfo info in type.GetFields())
            {
                // A field token (table 0x04) plus 0x06000000 gives a table 0x0A token with the
                // same row.
                MethodInfo meth = (MethodInfo)manifestModule.ResolveMethod(info.MetadataToken + 0x06000000);
                info.SetValue(null, Delegate.CreateDelegate(type, meth));
            }
        }

        static DelegateBinder()
        {
            manifestModule = typeof(DelegateBinder).Assembly.ManifestModule;
        }
    }
}
