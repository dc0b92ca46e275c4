using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Lornetec.HttpListener.Common
{
    /// <summary>
    /// A simple text/plain formatter that can read and write strings.
    /// </summary>
    public class PlainTextFormatter : MediaTypeFormatter
    {
        /// <summary>
        /// Constructor configuring what media types this formatter supports.
        /// </summary>
        public PlainTextFormatter()
        {
            // Accept text/plain content type
            SupportedMediaTypes.Add(new MediaTypeHeaderValue("text/plain"));
        }

        /// <summary>
        /// Overrides the default formatter to specify the class can read strings.
        /// </summary>
        /// <param name="type">Object type to read.</param>
        /// <returns>True if we can read it, false otherwise.</returns>
        public override bool CanReadType(Type type)
        {
            // Only string parameters are bound by this formatter; every other type is left to the
            // remaining formatters.
            return type == typeof(string);
        }

        /// <summary>
        /// Overrides the default formatter to specify the class can write strings.
        /// </summary>
        /// <param name="type">Object type to write.</param>
        /// <returns>True if we can write it, false otherwise.</returns>
        public override bool CanWriteType(Type type)
        {
            // Only string results are written, which makes the cast in WriteToStreamAsync hold for
            // every value this formatter is given.
            return type == typeof(string);
        }

        /// <summary>
        /// Reads strings from the stream and buffers it.
        /// </summary>
        /// <param name="type">Object type to read.</param>
        /// <param name="readStream">The stream to read from.</param>
        /// <param name="content">The media type header.</param>
        /// <param name="formatterLogger">A logging class to use to log warnings.</param>
        /// <returns>The deserialized object.</returns>
        public override async Task<object> ReadFromStreamAsync(Type type, Stream readStream, HttpContent content, IFormatterLogger formatterLogger)
        {
            // StreamReader with no encoding argument reads UTF-8 unless a byte order mark says
            // otherwise; the charset in the Content-Type header is not consulted.
            var reader = new StreamReader(readStream);
            // An empty body gives an empty string, not null.
            return await reader.ReadToEndAsync();
        }

        /// <summary>
        /// Writes a string to the stream.
        /// </summary>
        /// <param name="type">Object type to write.</param>
        /// <param name="value">The object instance.</param>
        /// <param name="writeStream">The stream to write to.</param>
        /// <param name="content">The media type header.</param>
        /// <param name="transportContext">Context holding the transport details.</param>
        /// <param name="cancellationToken">A cancellation support thingy token.</param>
        /// <returns>An async task.</returns>
        public override async Task WriteToStreamAsync(Type type, object value, Stream writeStream, HttpContent content, TransportContext transportContext, CancellationToken cancellationToken)
        {
            // The writer is not disposed, because disposing it would also close the response
            // stream the framework still owns.
            var writer = new StreamWriter(writeStream);
            // A null value writes nothing and leaves an empty body.
            await writer.WriteAsync((string)value);
            // Without this flush, buffered characters would never reach the stream, since the
            // writer is never closed.
            await writer.FlushAsync();
        }
    }
}
