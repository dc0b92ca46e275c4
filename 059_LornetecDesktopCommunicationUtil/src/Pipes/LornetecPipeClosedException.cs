/*
 * Defines a pipe-closed error derived from LornetecIoException; ClientPipe throws it, wrapping the
 * TimeoutException, when no server pipe accepts its connection.
 */
using System;
using Lornetec.Utilities.NetStandard.ExceptionHandling;

namespace Lornetec.DesktopCommunicationUtils.Pipes
{
    public class LornetecPipeClosedException : LornetecIoException
    {
        public LornetecPipeClosedException(string message) : base(message)
        {
        }

        public LornetecPipeClosedException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
