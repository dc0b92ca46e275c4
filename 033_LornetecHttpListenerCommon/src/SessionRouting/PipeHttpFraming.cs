/*
 * Sends and receives length-prefixed messages over a stream. Each frame is a 4-byte little-endian
 * length followed by that many payload bytes, flushed as one unit. The text and JSON helpers build
 * on WriteFrameAsync and ReadFrameAsync. Reads are capped at 256 bytes for text such as the hello
 * string and at 1 MiB for JSON, which uses web serializer defaults. The header helpers flatten
 * ASP.NET Core headers into two-element name/value arrays and back, dropping hop-by-hop headers
 * both ways through one shared case-insensitive set.
 */
using System;
using System.Buffers.Binary;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;

namespace Lornetec.HttpListener.Common.SessionRouting;

public static class PipeHttpFraming
{
   /// <summary>
   /// Sent by WriteHelloAsync. As UTF-8 it is 15 bytes, so its frame header is 0F 00 00 00.
   /// </summary>
   public const string Hello = "lornetec-http/1";

   #region JSON
   /// <summary>
   /// Web defaults give camelCase property names and case-insensitive property matching when
   /// reading.
   /// </summary>
   private static readonly JsonSerializerOptions OptionX = new(JsonSerializerDefaults.Web);
   #endregion

   /// <summary>
   /// Filled once by the static constructor and only read afterward. Lookups ignore case.
   /// </summary>
   private static readonly HashSet<string> HopByHop;

   public static bool IsHopByHop(string header)
   {
      return HopByHop.Contains(header);
   }

   #region Internal API
   internal static async Task WriteFrameAsync(
      Stream stream,
      ReadOnlyMemory<byte> payload,
      CancellationToken cancellationToken
   )
   {
      var header = new byte[4];

      // The prefix counts payload bytes only, not itself, so a 300-byte payload yields 2C 01 00
      // 00.
      BinaryPrimitives.WriteInt32LittleEndian(header, payload.Length);

      await stream.WriteAsync(header, cancellationToken)
                  .ConfigureAwait(false);

      // An empty payload sends just the four-byte header, which ReadFrameAsync turns into an empty
      // array.
      if (payload.Length > 0)
      {
         await stream.WriteAsync(payload, cancellationToken)
                     .ConfigureAwait(false);
      }

      // Flushing after each frame keeps it from sitting in a buffer while the peer waits for it.
      await stream.FlushAsync(cancellationToken)
                  .ConfigureAwait(false);
   }

   internal static async Task<byte[]> ReadFrameAsync(
      Stream stream,
      int maxBytes,
      CancellationToken cancellationToken
   )
   {
      var header = new byte[4];

      int read = await ReadExactAsync(stream, header, cancellationToken)
                       .ConfigureAwait(false);

      // Zero bytes before any header byte means the peer closed between frames. This is reported
      // as null, so callers must check for it.
      if (read == 0)
      {
         return null;
      }

      if (read < 4)
      {
         throw new EndOfStreamException("The pipe closed inside a frame length.");
      }

      int length = BinaryPrimitives.ReadInt32LittleEndian(header);

      // The length is checked before allocating, so a bad prefix cannot force a huge array. A
      // negative length comes from a prefix with its top bit set.
      if (length < 0 || length > maxBytes)
      {
         throw new InvalidDataException(
            $"A frame of {length} bytes is over the {maxBytes} allowed."
         );
      }

      var payload = new byte[length];

      int received = await ReadExactAsync(stream, payload, cancellationToken)
                           .ConfigureAwait(false);

      if (received < length)
      {
         throw new EndOfStreamException("The pipe closed inside a frame.");
      }

      return payload;
   }

   /// <summary>
   /// Keeps reading until the buffer is full or the stream reports its end. It returns how many
   /// bytes arrived so callers can tell a clean close from a truncated frame.
   /// </summary>
   private static async Task<int> ReadExactAsync(
      Stream stream,
      byte[] buffer,
      CancellationToken cancellationToken
   )
   {
      int total = 0;

      while (total < buffer.Length)
      {
         int read = await stream.ReadAsync(buffer.AsMemory(total), cancellationToken)
                                .ConfigureAwait(false);

         if (read == 0)
         {
            break;
         }

         total += read;
      }

      return total;
   }

   internal static Task WriteHelloAsync(
      Stream stream,
      CancellationToken cancellationToken
   )
   {
      return WriteFrameAsync(
         stream,
         Encoding.UTF8.GetBytes(Hello),
         cancellationToken
      );
   }

   internal static async Task<string> ReadTextFrameAsync(
      Stream stream,
      CancellationToken cancellationToken
   )
   {
      // Text frames longer than 256 bytes throw InvalidDataException instead of being read.
      byte[] frame = await ReadFrameAsync(
         stream, 256, cancellationToken
      ).ConfigureAwait(false);

      return frame is null
         ? null
         : Encoding.UTF8.GetString(frame);
   }

   internal static Task WriteJsonFrameAsync<T>(
      Stream stream,
      T value,
      CancellationToken cancellationToken
   )
   {
      byte[] json = JsonSerializer.SerializeToUtf8Bytes(value, OptionX);
      return WriteFrameAsync(stream, json, cancellationToken);
   }

   internal static async Task<T> ReadJsonFrameAsync<T>(
      Stream stream,
      CancellationToken cancellationToken
   ) where T : class
   {
      // 1 << 20 is 1,048,576 bytes, the largest JSON frame accepted.
      byte[] frame = await ReadFrameAsync(
         stream, (1 << 20), cancellationToken
      ).ConfigureAwait(false);

      return frame is null
         ? null
          : JsonSerializer.Deserialize<T>(
         frame,
         OptionX
      );
   }

   internal static List<string[]> HeadersToPairs(IHeaderDictionary headers)
   {
      var list = new List<string[]>();

      // A header with several values becomes several pairs, so two Accept values give two [Accept,
      // value] entries.
      foreach ((string name, StringValues values) in headers)
      {
         if (IsHopByHop(name))
         {
            continue;
         }

         foreach (string value in values)
         {
            // Null values become empty strings, so every pair holds two non-null strings.
            list.Add(new[] { name, value ?? "" });
         }
      }

      return list;
   }

   internal static void ApplyHeaderPairs(
      IHeaderDictionary headers,
      IEnumerable<string[]> pairs
   )
   {
      if (pairs == null)
      {
         return;
      }

      foreach (string[] pair in pairs)
      {
         // Pairs without exactly two elements are skipped rather than failing the whole set.
         if (pair.Length != 2 || IsHopByHop(pair[0]))
         {
            continue;
         }

         // Concat appends instead of overwriting, so repeated names from HeadersToPairs get back
         // their multiple values and any value already present is kept.
         headers[pair[0]] = StringValues.Concat(headers[pair[0]], pair[1]);
      }
   }
   #endregion

   #region Static Helpers
   static PipeHttpFraming()
   {
      HopByHop = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
      {
         "Connection",
         "Keep-Alive",
         "Proxy-Connection",
         "Transfer-Encoding",
         "TE",
         "Trailer",
         "Upgrade"
      };
   }
   #endregion
}
