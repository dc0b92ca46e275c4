/*
 * Event data pairing a log message with a level string, both fixed at construction and exposed
 * read-only.
 */
using System;

namespace Lornetec.FrontendBundle.Transport
{
    public class LogEventArgs : EventArgs
    {
        private readonly string message;
        private readonly string level;

        public string Message => message;
        public string Level => level;

        public LogEventArgs(string message, string level)
        {
            this.message = message;
            this.level = level;
        }
    }
}
