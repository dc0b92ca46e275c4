using System.Runtime.CompilerServices;

namespace Lornetec.Utilities.NetStandard
{
    /// <summary>
    /// Wraps an object so that equality and hashing go by reference identity, whatever Equals and
    /// GetHashCode the wrapped type overrides. Useful as a dictionary key to hold distinct instances.
    /// </summary>
    public readonly struct Reference<T> : IEquatable<Reference<T>> where T : class
    {
        public Reference(T value)
        {
            Value = value;
        }

        public T Value { get; }

        public bool Equals(Reference<T> other)
        {
            return ReferenceEquals(Value, other.Value);
        }

        public override bool Equals(object? obj)
        {
            return obj is Reference<T> other && Equals(other);
        }

        public override int GetHashCode()
        {
            return RuntimeHelpers.GetHashCode(Value);
        }

        public static bool operator ==(Reference<T> left, Reference<T> right) => left.Equals(right);

        public static bool operator !=(Reference<T> left, Reference<T> right) => !left.Equals(right);
    }

    public static class ReferenceExtensions
    {
        public static Reference<T> CreateReference<T>(this T value) where T : class
        {
            return new Reference<T>(value);
        }
    }
}
