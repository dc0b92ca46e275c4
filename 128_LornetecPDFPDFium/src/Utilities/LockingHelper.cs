using System;
using System.Runtime.CompilerServices;

namespace Lornetec.PDF.Common.Utilities
{
    /// <summary>
    /// Runs a computation under a lock of its own per owner object and member name, so one
    /// member's lazy work on an object never runs twice at once, while other members and other
    /// objects are not held up.
    /// </summary>
    public static class LockingHelper
    {
        private static readonly ConditionalWeakTable<object, LockTable> locksByOwner = new ConditionalWeakTable<object, LockTable>();

        public static T Do<T>(object owner, string memberName, Func<T> action)
        {
            lock (locksByOwner.GetValue(owner, _ => new LockTable()).For(memberName))
            {
                return action();
            }
        }

        private sealed class LockTable
        {
            private readonly System.Collections.Generic.Dictionary<string, object> locks =
                new System.Collections.Generic.Dictionary<string, object>();

            public object For(string memberName)
            {
                lock (locks)
                {
                    if (!locks.TryGetValue(memberName, out var memberLock))
                    {
                        locks[memberName] = memberLock = new object();
                    }
                    return memberLock;
                }
            }
        }
    }
}
