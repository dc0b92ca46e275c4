/*
 * Turns a browser drag-and-drop data object into a list of input files by pulling out either a
 * Mozilla URL entry or an item-keys JSON payload and passing each reference to caller-supplied
 * async resolvers. TryCreate tries the URL format first and returns as soon as it yields a file.
 * Otherwise it reads item-keys JSON through the Chromium binary reader, falls back to the Mozilla
 * text reader, and resolves each key's site URL and item ID. Each resolver runs on the thread pool
 * while the calling thread blocks on its result. Failures are logged and end in false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;
using Lornetec.Dms.InputFile;
using log4net;
using Newtonsoft.Json;

namespace Lornetec.Dms.SharePoint
{
    public static class SharePointDragAndDropHelper
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Extracts SharePoint files from a drag-and-drop <see cref="IDataObject"/>.
        /// Supports Mozilla URL links (text/x-moz-url) and browser custom data carrying
        /// application/x-item-keys, either in the "Chromium Web Custom MIME Data Format"
        /// or in the application/x-moz-custom-clipdata layout.
        /// </summary>
        /// <param name="resolveSharepointUrl">
        /// Optional callback that takes a modern SharePoint URL
        /// (sharepoint.com/.../_layouts/15/onedrive.aspx?id=...) and returns an IInputFile.
        /// </param>
        /// <param name="resolveFromListUrlAndItemId">
        /// Optional callback that takes a list URL and an item ID
        /// (from the application/x-item-keys format) and returns an IInputFile.
        /// </param>
        public static bool TryCreate(
            IDataObject dataObject,
            out IList<IInputFile> inputFiles,
            Func<string, System.Threading.Tasks.Task<IInputFile>> resolveSharepointUrl,
            Func<string, string, System.Threading.Tasks.Task<IInputFile>> resolveFromListUrlAndItemId)
        {
            // inputFiles stays null on every path that returns false, so callers must check the
            // return value before using it.
            inputFiles = null;
            if (dataObject == null) return false;

            // 1. Mozilla-URL — single URL
            if (dataObject.GetDataPresent("text/x-moz-url"))
            {
                // The payload is decoded as UTF-16, and only the text before the first newline is
                // passed to the resolver as the URL.
                var raw = ((MemoryStream)dataObject.GetData("text/x-moz-url")).ToArray();
                var text = Encoding.Unicode.GetString(raw);
                var urls = text.Split('\n');
                if (urls.Length > 0 && !string.IsNullOrWhiteSpace(urls[0]))
                {
                    try
                    {
                        // The calling thread waits for the resolver to finish. If it throws or
                        // returns null, control falls through to the custom-data path instead of
                        // returning.
                        var file = System.Threading.Tasks.Task.Run(() => resolveSharepointUrl(urls[0])).GetAwaiter().GetResult();
                        if (file != null)
                        {
                            inputFiles = new List<IInputFile> { file };
                            return true;
                        }
                    }
                    catch (Exception e)
                    {
                        _log.Warn("Drag/drop: failed to resolve mozilla URL: " + e.Message);
                    }
                }
            }

            // 2. Browser custom data — try both layouts: Chromium and Mozilla use different ones.
            try
            {
                // The Chromium layout is tried first; the Mozilla reader runs only when that one
                // returns null.
                var json = TryReadChromiumItemKeys(dataObject)
                           ?? TryReadMozillaItemKeys(dataObject);
                if (json == null)
                    return false;

                // The JSON is read dynamically; itemKeys is expected to be a list whose entries
                // are strings that are themselves JSON arrays.
                dynamic obj = JsonConvert.DeserializeObject(json);
                if (obj != null && obj.itemKeys != null)
                {
                    var result = new List<IInputFile>();
                    foreach (var key in obj.itemKeys)
                    {
                        string keyText = (string)key;
                        try
                        {
                            var entry = Newtonsoft.Json.Linq.JArray.Parse(keyText);
                            var siteUrl = entry[2].ToString();
                            var itemId = entry[3].ToString();
                            if (string.IsNullOrEmpty(siteUrl) || string.IsNullOrEmpty(itemId)) continue;

                            var file = System.Threading.Tasks.Task.Run(() => resolveFromListUrlAndItemId(siteUrl, itemId)).GetAwaiter().GetResult();
                            if (file != null)
                                result.Add(file);
                        }
                        catch (Exception e)
                        {
                            _log.Warn("Drag/drop: failed to resolve item key: " + e.Message);
                        }
                    }
                    // If no key resolves to a file, execution reaches the final return false.
                    if (result.Count > 0)
                    {
                        inputFiles = result;
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                // Any read or parse error, including an oversized string part, ends the whole
                // custom-data path with false.
                _log.Warn("Drag/drop: failed to read browser clipboard data: " + e.Message);
                return false;
            }

            return false;
        }

        /// <summary>
        /// Reads charCount UTF-16 characters and may skip trailing padding. For charCount 23,
        /// dataLen is 46 and padding is 2, so 48 bytes are consumed but only 46 are decoded. For
        /// charCount 4 or 3, there is no padding.
        /// </summary>
        private static string ReadStringPart(BinaryReader reader, uint charCount)
        {
            // Security: cap payload size to prevent memory exhaustion from crafted data.
            const int kMaxStringParts =1 << 16;
            // The product is computed in long so a large uint cannot wrap. The limit is 65536
            // bytes, which is 32768 characters.
            if ((long)charCount * sizeof(char) >kMaxStringParts) 
                throw new InvalidDataException($"Drag/drop string-part exceeds {kMaxStringParts} bytes");
            int dataLen = (int)charCount * sizeof(char);
            int padding = (charCount > 4 && charCount % 4 != 0) ? sizeof(char) : 0;
            var buffer = reader.ReadBytes(dataLen + padding);
            return Encoding.Unicode.GetString(buffer, 0, dataLen);
        }

        /// <summary>
        /// The binary layout is a total-size word, a part count, and then length-prefixed strings:
        /// a MIME type followed by its data. Only the first part is examined, so item keys stored
        /// in any later part are not found.
        /// </summary>
        private static string TryReadChromiumItemKeys(IDataObject dataObject)
        {
            if (!dataObject.GetDataPresent("Chromium Web Custom MIME Data Format"))
                return null;

            var raw = dataObject.GetData("Chromium Web Custom MIME Data Format") as MemoryStream;
            if (raw == null)
                return null;

            // Disposing the reader also closes the MemoryStream taken from the data object.
            using (var reader = new BinaryReader(raw))
            {
                reader.ReadUInt32(); // total size
                var numParts = reader.ReadUInt32();
                if (numParts < 1)
                    return null;

                var word1Len = reader.ReadUInt32();
                var mimeType = ReadStringPart(reader, word1Len);
                if (mimeType == null || !mimeType.Equals("application/x-item-keys", StringComparison.Ordinal))
                    return null;

                var word2Len = reader.ReadUInt32();
                return ReadStringPart(reader, word2Len);
            }
        }

        private static string TryReadMozillaItemKeys(IDataObject dataObject)
        {
            if (!dataObject.GetDataPresent("application/x-moz-custom-clipdata"))
                return null;

            var raw = dataObject.GetData("application/x-moz-custom-clipdata") as MemoryStream;
            if (raw == null)
                return null;

            using (var reader = new StreamReader(raw, Encoding.UTF8))
            {
                var text = reader.ReadToEnd();
                // Dropping every NUL character means neither the marker search nor the returned
                // JSON sees zero characters.
                text = text.Replace("\0", "");

                var controlCharIndex = text.IndexOf((char)0x14);
                if (controlCharIndex == -1)
                    return null;

                // Everything after the first character with code 0x14 is returned as the item-keys
                // JSON, and everything before it is discarded.
                text = text.Substring(controlCharIndex + 1);

                return text;
            }
        }
    }
}
