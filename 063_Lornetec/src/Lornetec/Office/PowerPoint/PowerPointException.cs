/*
 * Exception types for failures while automating PowerPoint, one general and one for a wrong
 * password. Every constructor passes its arguments unchanged to the Office base classes.
 */
#region Using

using System;
using System.Runtime.Serialization;
using Lornetec.Utilities.NetStandard.ExceptionHandling;

#endregion

// ReSharper disable once CheckNamespace
namespace Lornetec.Office.PowerPoint {
    /// <summary>
    /// The protected constructors taking SerializationInfo let the runtime rebuild these
    /// [Serializable] exceptions after serialization.
    /// </summary>
    [Serializable]
    public class PowerPointException : OfficeException {
        public PowerPointException(string friendlyMessage, string technicalMessage) : base(friendlyMessage, technicalMessage) {}

        public PowerPointException(string friendlyMessage, System.Runtime.InteropServices.COMException ex) : base(friendlyMessage, ex) {}

        public PowerPointException(string friendlyMessage, LornetecIoException ex) : base(friendlyMessage, ex) {}

        protected PowerPointException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext) {}
    }

    [Serializable]
    public class PowerPointIncorrectPasswordException : OfficeIncorrectPasswordException {
        public PowerPointIncorrectPasswordException(System.Runtime.InteropServices.COMException innerException) : base(innerException) {}

        protected PowerPointIncorrectPasswordException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext) {}
    }
}
