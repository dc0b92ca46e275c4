/*
 * Extension helpers that either return a clone marked with a change type or set a change type in
 * place. AsDeleted, AsInserted and AsChangeType apply the change to the object that Clone returns.
 * The IRevisable overload of SetChangeType accepts move types only when the runtime object is
 * IMoveable. The generic overload handles moves directly.
 */
using System;
using Lornetec.Utilities.NetStandard.ExceptionHandling;

namespace Lornetec.Html.Model.Elements
{
    public static class RevisableExtensions
    {
        public static T AsDeleted<T>(this T revisable) where T : IRevisable
        {
            // The cast back to T relies on Clone returning the same runtime type as the receiver.
            var deleted = (T)revisable.Clone();
            deleted.SetDeletedCascading();
            return deleted;
        }

        public static T AsInserted<T>(this T revisable) where T : IRevisable
        {
            var inserted = (T)revisable.Clone();
            inserted.SetInsertedCascading();
            return inserted;
        }

        public static void SetChangeType(this IRevisable revisable, ChangeType changeType)
        {
            switch (changeType)
            {
                case ChangeType.Match: revisable.SetMatched(); break;
                case ChangeType.Insert: revisable.SetInserted(); break;
                case ChangeType.Delete: revisable.SetDeleted(); break;
                case ChangeType.MoveFrom:
                    // Move types need an IMoveable element. MoveFrom on a revisable element that
                    // is not moveable reaches the throw.
                    if (revisable is IMoveable m1)
                    {
                        m1.SetCut();
                        break;
                    }
                    throw new InvalidCaseException(changeType);
                case ChangeType.MoveTo:
                    if (revisable is IMoveable m2)
                    {
                        m2.SetPaste();
                        break;
                    }
                    throw new InvalidCaseException(changeType);
                default:
                    throw new InvalidCaseException(changeType);
            }
        }

        /// <summary>
        /// For a T constrained to IMoveable, the generic SetChangeType is the better overload
        /// match, so move types never need the runtime type test.
        /// </summary>
        public static T AsChangeType<T>(this T moveable, ChangeType changeType) where T : IMoveable
        {
            var clone = (T)moveable.Clone();
            clone.SetChangeType(changeType);
            return clone;
        }

        public static void SetChangeType<T>(this T moveable, ChangeType changeType) where T : IMoveable
        {
            switch (changeType)
            {
                case ChangeType.Match: moveable.SetMatched(); break;
                case ChangeType.Insert: moveable.SetInserted(); break;
                case ChangeType.Delete: moveable.SetDeleted(); break;
                case ChangeType.MoveFrom: moveable.SetCut(); break;
                case ChangeType.MoveTo: moveable.SetPaste(); break;
                // Any value outside the five cases, such as a cast of an undefined number, throws
                // ArgumentOutOfRangeException.
                default:
                    throw new ArgumentOutOfRangeException(nameof(changeType), changeType, "AsChangeType called with unexpected change type.");
            }
        }
    }
}
