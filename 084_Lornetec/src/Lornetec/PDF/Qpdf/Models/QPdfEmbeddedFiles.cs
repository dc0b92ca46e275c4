/*
 * Embeds file bytes into a PDF and reads embedded files back by walking the catalog's
 * /Names/EmbeddedFiles name tree. On the write side, BuildAndRegister first builds a filespec
 * dictionary around a new /EmbeddedFile stream (Create) and then stores it under its file name
 * (Register). Register creates the /Names and /EmbeddedFiles dictionaries when they are missing;
 * otherwise it descends the tree by /Limits to a leaf, keeps that leaf's /Names array in ordinal
 * key order and widens /Limits on the way back. On the read side, EnumerateFileSpecs lazily yields
 * name and filespec pairs, and Enumerate also pulls each filespec's /EF stream data. All state
 * lives in the QPdfDoc objects passed in, and the class itself holds none.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.PDF.Qpdf.Models 
{
    static class QPdfEmbeddedFiles 
    {
        /// <summary>
        /// Create must run before Register because the filespec it builds is the value stored in
        /// the name tree, and that same instance is returned to the caller. Calling this twice with
        /// the same file name adds a second entry instead of replacing the first.
        /// </summary>
        public static QPdfDict BuildAndRegister(QPdfDoc doc, string fileName, byte[] bytes) 
        {
            QPdfDict filespec = Create(doc, fileName, bytes);
            Register(doc, fileName, filespec);
            return filespec;
        }

        /// <summary>
        /// walks the document's /Names/EmbeddedFiles name tree (depth-first, including nested
        /// /Kids, which is a legal encoding a linear scan of /Names alone would miss) and yields
        /// each entry's name, stream data and stream object id; entries with no extractable
        /// data are skipped rather than yielded
        /// </summary>
        public static IEnumerable<(string Name, byte[] Data, QPdfObjectId ObjectId)> Enumerate(
            QPdfDoc doc) 
        {
            foreach ((string name, QPdfDict specDict) in EnumerateFileSpecs(doc)) 
            {
                // A filespec without /EF, or whose /EF holds no stream under /F or /UF, gives null
                // here and is left out of the results. The yielded count can therefore be lower
                // than that of EnumerateFileSpecs.
                QPdfStream stream = ExtractDataStream(specDict);
                if (stream == null) 
                {
                    continue;
                }

                // Stream bytes are read only as the caller advances this lazy iterator, one entry
                // at a time.
                byte[] data = stream.GetData();
                QPdfObjectId objectId = stream.GetId();
                yield return (name, data, objectId);
            }
        }

        /// <summary>
        /// walks /Names/EmbeddedFiles name tree (depth-first, including nested /Kids, which is a
        /// legal encoding a linear scan of /Names alone would miss) and yields each entry's name
        /// along with its file specification dictionary as handles, without touching the embedded
        /// EF stream bytes at all (unlike Enumerate above, which decodes each stream)
        /// </summary>
        public static IEnumerable<(string Name, QPdfDict SpecDict)> EnumerateFileSpecs(QPdfDoc doc) 
        {
            QPdfDict root = doc.Root;
            // A catalog that lacks /Names or /EmbeddedFiles yields an empty sequence instead of
            // failing.
            if (!root.TryGetValue("/Names", out QPdfDict names))
            {
                yield break;
            }

            if (!names.TryGetValue("/EmbeddedFiles", out QPdfDict efTree))
            {
                yield break;
            }

            foreach ((string name, QPdfDict specDict) in EnumerateTreeFileSpecs(efTree))
            {
                yield return (name, specDict);
            }
        }

        private static IEnumerable<(string Name, QPdfDict SpecDict)> EnumerateTreeFileSpecs(
            QPdfDict root) 
        {
            // iterative DFS rather than recursive: an untrusted PDF's /Kids structure
            // can nest arbitrarily deep and overflow the stack; the visited-set guards
            // against same-id cycles
            HashSet<QPdfObjectId> visited = new HashSet<QPdfObjectId>();
            Stack<QPdfDict> work = new Stack<QPdfDict>();
            work.Push(root);

            while (work.Count > 0) 
            {
                QPdfDict node = work.Pop();

                // Only indirect objects carry an id to track. A direct, inline kid dictionary is
                // processed without a visited check. For example, a kid referenced from two /Kids
                // arrays under the same id has its entries yielded once.
                if (node.IsIndirect() && !visited.Add(node.GetId()))
                {
                    continue;
                }

                if (node.TryGetValue("/Names", out QPdfArray items))
                {
                    // /Names is a flat array of alternating keys and values. The i + 1 bound drops
                    // a trailing unpaired element, and pairs whose key is not a string or whose
                    // value is not a dictionary are skipped. A node's own entries are yielded
                    // before any of its kids.
                    for (int i = 0; i + 1 < items.Length; i += 2)
                    {
                        if (items[i] is not QPdfString nameObj) 
                        {
                            continue;
                        }

                        if (items[i + 1] is not QPdfDict specDict)
                        {
                            continue;
                        }

                        yield return (nameObj.Value, specDict);
                    }
                }

                // push kids in reverse so they're still visited in order
                if (node.TryGetValue("/Kids", out QPdfArray kids))
                {
                    for (int kidIdx = kids.Length - 1; kidIdx >= 0; kidIdx--) 
                    {
                        // Kid entries that are not dictionaries are ignored.
                        if (kids[kidIdx] is QPdfDict kid)
                        {
                            work.Push(kid);
                        }
                    }
                }
            }
        }

        private static QPdfStream ExtractDataStream(QPdfDict efSpecDict) 
        {
            if (!efSpecDict.TryGetValue("/EF", out QPdfDict efDict))
            {
                return null;
            }

            // /F is preferred, and /UF is read only when /F gives no stream. /F is also the key
            // under which Create stores the stream.
            if (efDict.TryGetValue("/F", out QPdfStream fileStream) || 
                efDict.TryGetValue("/UF", out fileStream)) 
            {
                return fileStream;
            }

            return null;
        }

        private static QPdfDict Create(QPdfDoc doc, string fileName, byte[] bytes) 
        {
            QPdfContext context = doc.Context;

            // The stream dict gets /Type /EmbeddedFile and a /Subtype holding the file's MIME
            // type, escaped as a PDF name by ToNameSafe.
            QPdfStream embeddedFileStream = context.CreateStream(bytes, true);
            QPdfDict embeddedFileDict = embeddedFileStream.GetDict();
            embeddedFileDict.ReplaceKey("/Type", context.CreateName("/EmbeddedFile"));
            embeddedFileDict.ReplaceKey("/Subtype", context.CreateName(
                ToNameSafe(fileName)));

            QPdfDict paramsDict = context.CreateDict(false);
            // /Size records the raw length of the byte array passed in; for example, a 1024-byte
            // array gives 1024.
            paramsDict.ReplaceKey("/Size", context.CreateInteger(bytes.Length));
            embeddedFileDict.ReplaceKey("/Params", paramsDict);

            QPdfDict efDict = context.CreateDict(false);
            efDict.ReplaceKey("/F", embeddedFileStream);

            QPdfDict filespecDict = context.CreateDict(true);
            filespecDict.ReplaceKey("/Type", context.CreateName("/Filespec"));
            // The file name is stored twice: /F holds it in PDFDocEncoding and /UF as UTF-16BE
            // text. /EF then points at the stream under /F, the key ExtractDataStream reads first.
            filespecDict.ReplaceKey("/F",  context.CreateBinaryString(PdfDocEncoding.Encode(fileName)));
            filespecDict.ReplaceKey("/UF", context.CreateBinaryString(EncodeAsPdfUnicode(fileName)));
            filespecDict.ReplaceKey("/EF", efDict);

            return filespecDict;
        }

        private static byte[] EncodeAsPdfUnicode(string value) 
        {
            // Builds a PDF Unicode text string: the FE FF byte order mark followed by big-endian
            // UTF-16. For "a" the result is FE FF 00 61, and an empty string yields just the two
            // marker bytes.
            byte[] utf16be = Encoding.BigEndianUnicode.GetBytes(value);

            byte[] result = new byte[utf16be.Length + 2];
            result[0] = 0xFE;
            result[1] = 0xFF;
            utf16be.CopyTo(result, 2);
            return result;
        }

        private static string ToNameSafe(string fileName) 
        {
            // The MIME type looked up for the file name becomes the body of the name. Characters
            // outside ASCII letters, digits, '-', '_' and '.' are written as '#' plus their hex
            // code, so "application/pdf" becomes "/application#2Fpdf".
            string mime = MimeTypes.ForFileName(fileName);
            var sb = new StringBuilder(mime.Length + 4);
            sb.Append('/');

            foreach (char c in mime) 
            {
                if (IsNameSafe(c))
                {
                    sb.Append(c);
                }
                else
                {
                    sb.Append('#').Append(((int)c).ToString("X2", CultureInfo.InvariantCulture));
                }
            }

            return sb.ToString();
        }

        private static void Register(QPdfDoc doc, string fileName, QPdfDict filespecDict) 
        {
            QPdfContext context = doc.Context;
            QPdfDict root = doc.Root;

            // A missing /Names dictionary is created and attached to the catalog.
            if (!root.TryGetValue("/Names", out QPdfDict names)) 
            {
                names = context.CreateDict(true);
                root.ReplaceKey("/Names", names);
            }

            // When /EmbeddedFiles is absent, a new root is created holding the single pair and the
            // method returns early, so InsertIntoTree only ever receives an existing tree.
            if (!names.TryGetValue("/EmbeddedFiles", out QPdfDict efTree)) 
            {
                efTree = context.CreateDict(true);
                // a single-entry tree gets /Names directly (no need for /Kids until it
                // outgrows one node)
                efTree.ReplaceKey("/Names", CreatePair(context, fileName, filespecDict));
                names.ReplaceKey("/EmbeddedFiles", efTree);
                return;
            }

            InsertIntoTree(context, efTree, fileName, filespecDict);
        }

        /// <summary>
        /// Handles three node shapes. A node with /Names gets the entry at its sorted position. A
        /// node with /Kids recurses into the kid chosen by FindKidForName, or appends a new
        /// one-entry leaf when no kid is a dictionary. A node with neither gets a fresh /Names
        /// array holding the pair. Limits are widened on each node after its subtree is updated, so
        /// the ancestors on the path cover the new name.
        /// </summary>
        private static void InsertIntoTree(
            QPdfContext context,
            QPdfDict node,
            string name,
            QPdfDict filespecDict) 
        {
            if (node.TryGetValue("/Names", out QPdfArray names)) 
            {
                InsertLeafEntry(context, names, name, filespecDict);
                UpdateLimits(context, node, name);
                return;
            }

            if (node.TryGetValue("/Kids", out QPdfArray kids)) 
            {
                QPdfDict target = FindKidForName(kids, name);
                if (target != null) 
                {
                    InsertIntoTree(context, target, name, filespecDict);
                }
                else
                {
                    kids.Add(CreateLeaf(context, name, filespecDict));
                }

                UpdateLimits(context, node, name);
                return;
            }

            node.ReplaceKey("/Names", CreatePair(context, name, filespecDict));
        }

        /// <summary>
        /// A new leaf's /Limits start as [name name] because it holds one key, and UpdateLimits
        /// widens them on later inserts.
        /// </summary>
        private static QPdfDict CreateLeaf(QPdfContext context, string name, QPdfDict filespecDict) 
        {
            QPdfDict leaf = context.CreateDict(true);
            leaf.ReplaceKey("/Names", CreatePair(context, name, filespecDict));

            QPdfArray limits = context.CreateArray();
            limits.Add(context.CreateString(name));
            limits.Add(context.CreateString(name));
            leaf.ReplaceKey("/Limits", limits);
            return leaf;
        }

        /// <summary>
        /// Returns a two-element key/value array, the shape a /Names array takes for one entry.
        /// </summary>
        private static QPdfArray CreatePair(QPdfContext context, string name, QPdfDict filespecDict) 
        {
            QPdfArray pair = context.CreateArray();
            pair.Add(context.CreateString(name));
            pair.Add(filespecDict);
            return pair;
        }

        /// <summary>
        /// Returns the first dictionary kid whose upper limit sorts ordinally at or above the name.
        /// Failing that, it returns the last dictionary kid, so a name past every range extends the
        /// rightmost kid. It returns null only when no kid is a dictionary. Kids lacking a
        /// two-element /Limits or a string upper bound are never matched, but one can still be the
        /// fallback. Example: for kids with limits [a c] and [d f], "b" picks the first kid, while
        /// "e" and "z" pick the second.
        /// </summary>
        private static QPdfDict FindKidForName(QPdfArray kids, string name) 
        {
            QPdfDict lastKid = null;
            foreach (QPdfObject kidObj in kids.Items) 
            {
                if (kidObj is not QPdfDict kid)
                {
                    continue;
                }

                lastKid = kid;
                if (!kid.TryGetValue("/Limits", out QPdfArray limits) || limits.Length != 2)
                {
                    continue;
                }

                if (limits[1] is not QPdfString upper)
                {
                    continue;
                }

                if (string.CompareOrdinal(name, upper.Value) <= 0)
                {
                    return kid;
                }
            }

            return lastKid;
        }

        /// <summary>
        /// Only widens a two-element /Limits: the lower bound is replaced when the name sorts below
        /// it, and the upper bound when the name sorts above it. Nodes without such limits, such as
        /// a tree root, are left alone.
        /// </summary>
        private static void UpdateLimits(QPdfContext context, QPdfDict node, string name) 
        {
            if (!node.TryGetValue("/Limits", out QPdfArray limits) || limits.Length != 2)
            {
                return;
            }

            if (limits[0] is QPdfString lower && string.CompareOrdinal(name, lower.Value) < 0)
            {
                limits.SetItem(0, context.CreateString(name));
            }

            if (limits[1] is QPdfString upper && string.CompareOrdinal(name, upper.Value) > 0)
            {
                limits.SetItem(1, context.CreateString(name));
            }
        }

        private static void InsertLeafEntry(
            QPdfContext context,
            QPdfArray names,
            string key,
            QPdfDict filespecDict) 
        {
            // Defaults to appending, then scans the keys for the first one ordinally greater than
            // the new key and inserts the pair before it. An equal key is not greater, so a
            // duplicate lands after the existing entry. Example: [(a) X (c) Y] with key b gives
            // insertAt 2 and [(a) X (b) F (c) Y].
            int insertAt = names.Length;
            for (int i = 0; i + 1 < names.Length; i += 2) 
            {
                if (names[i] is not QPdfString existing)
                {
                    continue;
                }

                if (string.CompareOrdinal(key, existing.Value) < 0) 
                {
                    insertAt = i;
                    break;
                }
            }

            names.Insert(insertAt, context.CreateString(key));
            names.Insert(insertAt + 1, filespecDict);
        }

        /// <summary>
        /// Accepts ASCII letters, digits, '-', '_' and '.' only; ToNameSafe escapes every other
        /// character, including '/'.
        /// </summary>
        private static bool IsNameSafe(char c) 
        {
            return (c >= 'A' && c <= 'Z') ||
                   (c >= 'a' && c <= 'z') ||
                   (c >= '0' && c <= '9') ||
                   c == '-' || c == '_' || c == '.';
        }
    }
}
