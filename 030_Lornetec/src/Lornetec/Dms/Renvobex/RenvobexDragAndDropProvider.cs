/*
 * Turns data dropped onto the application into DMS input files, trying two paths in order. First
 * it reads a URL from the "text/x-moz-url" format and resolves it as a single document. If that
 * yields nothing or throws, it falls back to a JSON payload holding an itemKeys array, taken from
 * one of two custom-data formats, and resolves each key through a list URL and item id. Both
 * resolvers come from the injected service and are waited on synchronously, so the call blocks
 * until resolution finishes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Lornetec.Dms.InputFile;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lornetec.Dms.Renvobex {
    public class RenvobexDragAndDropProvider : NetFramework.IDragAndDropProvider {
        private RenvobexService _renvobexService;

        public RenvobexDragAndDropProvider(RenvobexService renvobexService) {
            _renvobexService = renvobexService;
        }

        /// <summary>
        /// Binds the service's two resolvers to the static worker, so the parsing logic depends
        /// only on the delegates it is given.
        /// </summary>
        public bool TryCreate(IDataObject dataObject, out IList<InputFile.IInputFile> inputFiles) {
            return TryCreate(dataObject, out inputFiles,
                _renvobexService.ResolveSharepointUrl, _renvobexService.ResolveFromListUrlAndItemId);
        }

        private static bool TryCreate(
            IDataObject d,
            out IList<IInputFile> inputFiles,
            Func<string, Task<IInputFile>> resolveUrl,
            Func<string, string, Task<IInputFile>> resolveFromListUrlAndItemId) {

            // Callers see null whenever the method returns false.
            inputFiles = null;

            // Resolves as a single document
            if (d.GetDataPresent("text/x-moz-url")) {
                MemoryStream stream = (MemoryStream)d.GetData("text/x-moz-url");

                // The URL format is decoded as UTF-16, and only the text before the first newline
                // is passed to the resolver.
                string url = Encoding.Unicode.GetString(stream.ToArray());
                string[] contents = url.Split('\n');

                if (contents[0] != null) {
                    try {
                        // Blocks on the async resolver through Task.Run so that this synchronous
                        // method can return its result. A null file or an exception falls through
                        // to the multi-item path below.
                        IInputFile file = Task.Run(() => resolveUrl(contents[0])).GetAwaiter().GetResult();

                        if (file != null) {
                            inputFiles = new List<IInputFile> { file };
                            return true;
                        }
                    } catch (Exception) {
                        // If this somehow fails, we can continue onto resolving multiple files
                    }
                }
            }

            // Resolves to multiple documents
            string json = ExtractTextViaItemKeysClipboardFormat(d) ?? ExtractTextViaMozCustomClipdataFormat(d);
            // The item-keys format is tried before the moz custom-data format. If neither is
            // present, nothing was recognised and the method fails.
            if (json == null) return false;

            dynamic objResults;
            try {
                objResults = JsonConvert.DeserializeObject(json);
                if (objResults == null) return false;

                // The JSON is deserialised dynamically, so a payload without an itemKeys member
                // gives null here. Malformed JSON is caught, and both cases report false.
                if (objResults.itemKeys == null) return false;
            } catch (Exception) {
                return false;
            }

            var inputFilesList = new List<IInputFile>();

            foreach (string itemKey in objResults.itemKeys) {
                if (itemKey == null) continue;

                try {
                    // Each key is itself a JSON array string, with index 2 holding the list URL
                    // and index 3 the item id. For example, a key with only three elements throws
                    // on data[3] and is skipped by the catch.
                    var data = JArray.Parse(itemKey);
                    var listUrl = data[2].ToString();
                    var itemId = data[3].ToString();

                    if (string.IsNullOrEmpty(listUrl) || string.IsNullOrEmpty(itemId)) continue;

                    var file = Task.Run(() => resolveFromListUrlAndItemId(listUrl, itemId)).GetAwaiter().GetResult();
                    if (file != null) inputFilesList.Add(file);

                } catch (Exception) {
                    // Resolve Single Failed: Keep going
                }
            }

            // Succeeds if at least one key resolved. Keys that failed are dropped, so a partly
            // resolved drop still returns true.
            if (inputFilesList.Count > 0) {
                inputFiles = inputFilesList;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads a UTF-16 string of length characters and consumes padding after it. For example,
        /// length 23 reads 46 + 2 = 48 bytes and decodes the first 46. Length 4 reads exactly 8
        /// bytes, and length 3 reads 6 bytes with no padding, because padding is added only when
        /// length exceeds 4.
        /// </summary>
        private static string ReadChromiumCustomClipData(BinaryReader reader, uint length) {
            int byteLength = (int)length * 2;
            int maybePadding = (length > 4 && length % 4 != 0) ? 2 : 0;
            byte[] data = reader.ReadBytes(byteLength + maybePadding);

            return Encoding.Unicode.GetString(data, 0, byteLength);
        }

        /// <summary>
        /// Expects this binary layout: a uint32 total size (ignored), a uint32 entry count, then
        /// for the first entry a uint32 type length, the type text, a uint32 value length and the
        /// value text. Only the first entry is inspected. If its type is not
        /// "application/x-item-keys", the method returns null so the caller tries the other format.
        /// Disposing the reader also disposes the stream returned by the data object.
        /// </summary>
        private static string ExtractTextViaItemKeysClipboardFormat(IDataObject d) {
            var chromiumCustomClipdataFormat = "Chromium Web Custom MIME Data Format";
            if (!d.GetDataPresent(chromiumCustomClipdataFormat)) return null;

            if (!(d.GetData(chromiumCustomClipdataFormat) is MemoryStream memoryStream)) {
                return null;
            }

            using (BinaryReader reader = new BinaryReader(memoryStream)) {
                reader.ReadUInt32(); // size
                uint numberOfEntries = reader.ReadUInt32();

                if (numberOfEntries < 1) {
                    return null;
                }

                uint typeSize = reader.ReadUInt32();
                string type = ReadChromiumCustomClipData(reader, typeSize);
                if (type == null || !type.Equals("application/x-item-keys", StringComparison.Ordinal)) {
                    return null;
                }

                uint formatSize = reader.ReadUInt32();
                string format = ReadChromiumCustomClipData(reader, formatSize);
                return format;
            }
        }

        /// <summary>
        /// Reads the payload as UTF-8 and deletes every NUL character, which leaves ASCII text
        /// readable when it was stored as UTF-16. The JSON is everything after the first U+0014
        /// character, and null is returned when that character is absent.
        /// </summary>
        private static string ExtractTextViaMozCustomClipdataFormat(IDataObject d) {
            var firefoxCustomClipdataFormat = "application/x-moz-custom-clipdata";
            if (!d.GetDataPresent(firefoxCustomClipdataFormat)) return null;

            if (!(d.GetData(firefoxCustomClipdataFormat) is MemoryStream memoryStream)) {
                return null;
            }

            using (StreamReader reader = new StreamReader(memoryStream, Encoding.UTF8)) {
                string text = reader.ReadToEnd();

                text = text.Replace("\0", "");
                int startOfJson = text.IndexOf('\x14');
                if (startOfJson == -1) {
                    return null;
                }

                text = text.Substring(startOfJson + 1);

                return text;
            }
        }
    }
}
