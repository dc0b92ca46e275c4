/*
 * Immutable event data carrying an error message and its source text, both set once by the
 * constructor.
 */
using System;

namespace Lornetec.WebFrame
{
    public class WebFrameErrorEventArgs : EventArgs
    {
        readonly string message;
        readonly string source;

        public string Message => this.message;

        public string Source => source;

        public WebFrameErrorEventArgs(string message, string source)
        {
            this.message = message;
            this.source = source;
        }
    }
}
