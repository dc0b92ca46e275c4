/*
 * Exception for Outlook failures. It carries a user-facing message plus technical text or a
 * COMException, passed to the OfficeException base.
 */
using System;
using System.Runtime.Serialization;

namespace Lornetec.Office.Outlook
{
    [Serializable]
    public class OutlookException : OfficeException
    {
        public OutlookException(string friendlyMessage, string technicalMessage) : base(friendlyMessage, technicalMessage)
        {
        }

        public OutlookException(string friendlyMessage, System.Runtime.InteropServices.COMException ex) : base(friendlyMessage, ex)
        {
        }

        /// <summary>
        /// Used by binary serialization to rebuild the exception from stored data.
        /// </summary>
        protected OutlookException(
            SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
        }
    }
}
