/*
 * Wraps an exception with the Side on which it occurred. The message prefixes the inner message
 * with that side.
 */
using System;
using System.Runtime.Serialization;
using Lornetec.Utilities.NetStandard;

namespace Lornetec.CompareMessaging
{
    [Serializable]
    public class SideException : Exception
    {
        /// <summary>
        /// The side on which the underlying exception originally occurred.
        /// </summary>
        public readonly Side Side;

        public bool IsLeft  => Side == Side.Left;
        public bool IsRight => Side == Side.Right;

        /// <summary>
        /// innerException must be non-null, since its Message is read while building the base
        /// message.
        /// </summary>
        public SideException(Side side, Exception innerException)
            : base($"An error occurred on the {side} side: {innerException.Message}", innerException)
        {
            Side = side;
        }

        /// <summary>
        /// Side is not restored here, so it keeps its default value after deserialization.
        /// </summary>
        protected SideException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(
            serializationInfo, streamingContext)
        {
        }
    }
}
