using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

using Lornetec.Dms.InputFile;
using log4net;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lornetec.Dms.Windows.SharePoint
{
    public static class SharePointDragAndDropHelper
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Tries to extract SharePoint file(s) from browser drag/drop data.
        ///
        /// 1. "text/x-moz-url": the first line is resolved as a SharePoint URL.
        ///
        /// 2. Item keys: a JSON object {"itemKeys": [...]} read from the
        ///    "Chromium Web Custom MIME Data Format" stream (Chrome / Edge) or from the
        ///    "application/x-moz-custom-clipdata" stream (Firefox). Each item key is a
        ///    JSON array whose elements 2 and 3 are resolved as list URL and item id.
        /// </summary>
        public static bool TryCreate(IDataObject dataObject, out IList<IInputFile> inputFiles, Func<string, Task<IInputFile>> resolveSharepointUrl, Func<string, string, Task<IInputFile>> resolveFromListUrlAndItemId)
        {
            // Cleared first so every false return leaves the out value null.
            inputFiles = null;

            if (dataObject == null)
            {
                return false;
            }

            // --- Firefox / Mozilla: "text/x-moz-url" contains the SharePoint URL ---
            if (dataObject.GetDataPresent("text/x-moz-url"))
            {
                var data = dataObject.GetData("text/x-moz-url") as MemoryStream;

                if (data != null)
                {
                    // Mozilla URL data is UTF-16, so a UTF-8 decode here would garble the URL.
                    var decoded = Encoding.Unicode.GetString(data.ToArray());
                    var lines = decoded.Split('\n');

                    if (lines.Length > 0 && !string.IsNullOrWhiteSpace(lines[0]))
                    {
                        try
                        {
                            // Task.Run keeps the resolver's continuations off this thread, so
                            // blocking on the result cannot deadlock a UI synchronization context.
                            var inputFile = Task.Run(()=>resolveSharepointUrl(lines[0])).GetAwaiter().GetResult();
                            if (inputFile != null)
                            {
                                inputFiles = new List<IInputFile> { inputFile };
                                return true;
                            }
                        }
                        catch (Exception ex)
                        {
                            // not a valid SharePoint URL — continue to other formats
                            log.Warn("Drag/drop: failed to resolve mozilla URL: " + ex.Message);
                        }
                    }
                }
            }

            // --- Chrome / Edge (Chromium) or Firefox: read item keys from custom clipboard data ---
            try
            {
                // Chromium is tried first; the Firefox stream is read only when the Chromium
                // format is absent or yields no item-keys JSON.
                var jsonLine = ReadChromiumItemKeysJson(dataObject)
                            ?? ReadFirefoxCustomClipboard(dataObject);

                if (jsonLine == null)
                {
                    return false;
                }

                // Untyped deserialization yields a JObject, so a missing itemKeys property reads
                // as null instead of throwing.
                dynamic itemKeysObj = JsonConvert.DeserializeObject(jsonLine);

                if (itemKeysObj != null && itemKeysObj.itemKeys != null)
                {
                    var files = new List<IInputFile>();

                    foreach (var itemInfoObj in itemKeysObj.itemKeys)
                    {
                        // Each entry is itself a JSON array serialized as a string, so it is
                        // parsed a second time below.
                        var itemInfoStr = (string)itemInfoObj;
                        try
                        {   
                            // Fewer than four elements throws here and skips only this entry;
                            // other keys still resolve.
                            var itemInfoArr = JArray.Parse(itemInfoStr);
                            var listUrl = itemInfoArr[2].ToString();
                            var itemId = itemInfoArr[3].ToString();

                            if (string.IsNullOrEmpty(listUrl) || string.IsNullOrEmpty(itemId))
                            {
                                continue;
                            }

                            // Files are resolved one at a time, so the drop waits for the sum of
                            // all resolver calls.
                            var file = Task.Run(()=>resolveFromListUrlAndItemId(listUrl, itemId)).GetAwaiter().GetResult();
                            if (file != null)
                            {
                                files.Add(file);
                            }
                        }
                        catch (Exception ex)
                        {
                            log.Warn("Drag/drop: failed to resolve item key: " + ex.Message);
                        }
                    }

                    // Returns false when every key failed or resolved to null, so a partial result
                    // is never empty.
                    if (files.Count > 0)
                    {
                        inputFiles = files;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Stream or JSON failures end the attempt; the drop is then reported as not
                // SharePoint.
                log.Warn("Drag/drop: failed to read browser clipboard data: " + ex.Message);
                // not a browser clipboard format or failed to parse
            }

            return false;
        }

        // ------------------------------------------------------------------
        // Chromium Web Custom MIME Data Format
        //
        // Layout: uint32 (skipped), uint32 entry count, then strings each
        // prefixed by a uint32 length in UTF-16 characters.
        //
        // The first string must be "application/x-item-keys"; the second is
        // the item-keys JSON: {"itemKeys" : ["[...]", ...]}
        // ------------------------------------------------------------------
        private static string ReadChromiumItemKeysJson(IDataObject dataObject)
        {
            const string chromiumFormat = "Chromium Web Custom MIME Data Format";

            if (!dataObject.GetDataPresent(chromiumFormat))
            {
                return null;
            }

            if (dataObject.GetData(chromiumFormat) is not MemoryStream ms)
            {
                return null;
            }

            // Disposing the reader also disposes the stream returned by GetData.
            using var reader = new BinaryReader(ms);
            reader.ReadUInt32(); // first DWORD, skipped
            // A zero entry count means no MIME-type string follows, so reading further would run
            // past the data.
            if (reader.ReadUInt32() < 1)
            {
                return null; // no fragments
            }

            // Part 1 must be the MIME type
            var lenByteCount = reader.ReadUInt32();
            // Only the first entry's type is checked, so item keys stored in a later entry are not
            // found.
            var mimeType = ReadUtf16(reader, lenByteCount);
            if (mimeType == null || !mimeType.Equals("application/x-item-keys", StringComparison.Ordinal))
            {
                return null;
            }

            var lenByteData = reader.ReadUInt32();
            var jsonLine = ReadUtf16(reader, lenByteData);

            return jsonLine;
        }

        // ------------------------------------------------------------------
        // Firefox Custom Clipboard Format
        //
        // Mozilla writes a custom clipdata stream in which the item-keys JSON
        // follows a \x14 type marker. NUL characters are stripped first.
        // ------------------------------------------------------------------
        private static string ReadFirefoxCustomClipboard(IDataObject dataObject)
        {
            if (!dataObject.GetDataPresent("application/x-moz-custom-clipdata"))
            {
                return null;
            }

            if (dataObject.GetData("application/x-moz-custom-clipdata") is not MemoryStream ms)
            {
                return null;
            }

            using var sr = new StreamReader(ms, Encoding.UTF8);
            var text = sr.ReadToEnd();
            // strip NUL characters and take everything after the \x14 marker
            text = text.Replace("\x00", "");
            // A stream without the marker yields null, so this format is treated as absent.
            var skipTo = text.IndexOf('\x14');
            if (skipTo == -1)
            {
                return null;
            }

            // Everything after the marker is kept, including any trailing entries, and handed to
            // the JSON parser as-is.
            text = text.Substring(skipTo + 1);
            return text;
        }

        // ------------------------------------------------------------------
        // Low-level Chromium stream helpers
        // ------------------------------------------------------------------
        private static string ReadUtf16(BinaryReader reader, uint lenBytesLookup)
        {
            // Chromium length is in UTF-16 code units (bytes / 2), not raw bytes.
            // Guard against runaway allocation from malformed streams before reading.
            const uint MaxFragmentChars = 64 * 1024;
            // The cast to long keeps the doubling from wrapping at 32 bits; at most 32768
            // characters pass.
            if ((long)lenBytesLookup * 2 > MaxFragmentChars)
            {
                throw new InvalidDataException($"Drag/drop string-part exceeds {MaxFragmentChars} bytes");
            }

            var charCount = (int)lenBytesLookup;
            // Safe from overflow because the guard above caps the count at 32768.
            var byteCount = charCount * 2;

            // Skip 2 padding bytes when the character count is above 4 and not a multiple of 4.
            var alignmentBytes = (lenBytesLookup > 4 && lenBytesLookup % 4 != 0) ? 2 : 0;

            // Reading the padding keeps the reader aligned for the next length prefix; e.g. 7
            // characters read 16 bytes but decode only 14.
            var data = reader.ReadBytes(byteCount + alignmentBytes);
            return Encoding.Unicode.GetString(data, 0, byteCount);
        }
    }
}
