using System;

namespace Lornetec.Sweeper.Engine.Media
{
    /// <summary>
    /// Represents errors that occur during ExifTool operations.
    /// </summary>
    [Serializable]
    public class ExifToolException : Exception
    {
        /// <summary>
        /// Only a message is taken; no inner exception is carried along.
        /// </summary>
        public ExifToolException(string message) : base(message) { }
    }
}
