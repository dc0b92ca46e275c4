using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Lornetec.Bind.Pii;
using Lornetec.Bind.Text;
using Lornetec.Bind.Types;
using Lornetec.Bind.Worker.Contracts;
using Xunit;

namespace Lornetec.Bind.Tests
{
    /// <summary>
    /// pii.scan on a tiny token classifier the test writes: one Gather from a [vocabulary, 49] table, so each
    /// token id carries fixed label scores, and a WordPiece vocab.txt of a few entries.
    /// </summary>
    public sealed partial class TaskKindTests
    {
        // Label 0 is outside; type k has B = 2k + 1 and I = 2k + 2 (EMAIL_ADDRESS is type 4, PERSON type 14).
        private const int BEmail = 9, IEmail = 10, BPerson = 29;

        /// <summary>
        /// Row order is token id order: vocab.txt is written line by line from these pieces, and
        /// row i of the Gather table holds piece i's label. The pieces are lowercase, yet the tests
        /// expect "Alice" in the text to match "alice".
        /// </summary>
        private static readonly (string Piece, int Label)[] Vocab =
        [
            ("[PAD]", 0), ("[UNK]", 0), ("[CLS]", 0), ("[SEP]", 0), ("write", 0), ("to", 0), ("at", 0), ("today", 0), ("word", 0),
            ("alice", BPerson), ("bob", BEmail), ("##99", IEmail), ("@", IEmail), ("exam", IEmail), ("##ple", IEmail), (".", IEmail), ("com", IEmail),
        ];

        [Fact]
        public async Task PiiScan_FindsANameAndAMultiPieceEmail_AtTheirCharacterRanges()
        {
            const string text = "Write to Alice at bob99@example.com today";
            var pins = PiiModel("model", Vocab.Select(v => v.Piece));

            var scan = Scan(Completed(await Run("p1", "pii.scan", pins, [PageFile("t1", text)])));

            Assert.Equal(pins["modelSha256"], scan.ModelSha256, ignoreCase: true);
            Assert.Equal(
                new[] { (PiiLabel.Person, text.IndexOf("Alice"), 5), (PiiLabel.Email, text.IndexOf("bob99"), "bob99@example.com".Length) },
                scan.Spans.Select(s => (s.Label, s.Start, s.Length)));
        }

        [Fact]
        public async Task PiiScan_PageLongerThanAWindow_FindsTheNameInTheOverlapOnce()
        {
            // 300 tokens give windows at 0 and 222; token 240 lies in both and is most centred in the second.
            var text = string.Join(" ", Enumerable.Repeat("word", 240)) + " Alice " + string.Join(" ", Enumerable.Repeat("word", 59));
            var pins = PiiModel("model", Vocab.Select(v => v.Piece));

            var scan = Scan(Completed(await Run("p2", "pii.scan", pins, [PageFile("t2", text)])));

            var span = Assert.Single(scan.Spans);
            // Each "word " takes five characters, so Alice starts at 240 * 5 = 1200.
            Assert.Equal((PiiLabel.Person, 240 * 5, 5), (span.Label, span.Start, span.Length));
        }

        [Fact]
        public async Task PiiScan_WrongModelPin_FailsModelUnavailable()
        {
            var pins = PiiModel("model", Vocab.Select(v => v.Piece));
            // Pinning the model to the vocab file's hash makes the model hash check fail, and the
            // failure details must name the expected value.
            pins["modelSha256"] = pins["vocabSha256"];

            var failed = Assert.IsType<TaskEvent.Failed>(await Run("p3", "pii.scan", pins, [PageFile("t3", "Alice")]));

            Assert.Equal("modelUnavailable", failed.ErrorKey);
            Assert.Contains("expected " + pins["vocabSha256"], failed.Details);
        }

        [Fact]
        public async Task PiiScan_VocabWithoutCls_FailsModelUnavailable()
        {
            // Only vocab.txt loses [CLS]; the model's Gather table is still built from the full
            // Vocab.
            var pins = PiiModel("nocls", Vocab.Select(v => v.Piece).Where(p => p != "[CLS]"));

            var failed = Assert.IsType<TaskEvent.Failed>(await Run("p4", "pii.scan", pins, [PageFile("t4", "Alice")]));

            Assert.Equal("modelUnavailable", failed.ErrorKey);
            Assert.Contains("[CLS]", failed.Details);
        }

        private static PiiScanResult Scan(TaskEvent.Completed scan)
        {
            using var stream = File.OpenRead(Assert.Single(scan.Outputs).TempPath);
            return PiiScanJson.Read(stream);
        }

        /// <summary>A T file of one page holding <paramref name="text"/>.</summary>
        private string PageFile(string name, string text)
        {
            using var t = new MemoryStream();
            // Wraps the text as page 1 of a DocumentText, serialises it in memory and writes it to
            // name + ".t.gz" under the test directory.
            new DocumentTextJson().Write(new DocumentText("0", "test", [new PageText(1, new PageSize(0, 0), 0, TextOrigin.Own, null, null, text, [], [])], []), t);
            return Write(name + ".t.gz", t.ToArray());
        }

        /// <summary>Writes model_int8.onnx and vocab.txt under <paramref name="name"/>; the options pin both.</summary>
        private Dictionary<string, string> PiiModel(string name, IEnumerable<string> vocab)
        {
            var modelDir = Directory.CreateDirectory(Path.Combine(dir, name)).FullName;
            var model = Path.Combine(modelDir, PiiSessionPool.ModelFile);
            var vocabFile = Path.Combine(modelDir, PiiSessionPool.VocabFile);
            File.WriteAllBytes(model, Onnx.Gather(Vocab.Select(v => v.Label).ToArray(), 49));
            File.WriteAllLines(vocabFile, vocab);
            // Returns the options pii.scan reads: the model folder and the SHA-256 pins of both
            // files.
            return new() { ["modelDir"] = modelDir, ["modelSha256"] = Hash(model), ["vocabSha256"] = Hash(vocabFile) };
        }

        /// <summary>The ONNX protobuf of logits = Gather(table, input_ids), table row i scoring label labels[i] 10 and the rest 0;
        /// attention_mask and token_type_ids are declared inputs no node reads.</summary>
        private static class Onnx
        {
            public static byte[] Gather(int[] labels, int width)
            {
                var table = new float[labels.Length * width];
                // Row i gets 10 in column labels[i] and zero everywhere else; a row labelled 0
                // stays all zero.
                for (var i = 0; i < labels.Length; i++)
                    table[(i * width) + labels[i]] = labels[i] == 0 ? 0 : 10;
                var raw = new byte[table.Length * 4];
                // Copies the floats' in-memory bytes as the initializer's raw data.
                Buffer.BlockCopy(table, 0, raw, 0, raw.Length);
                // The single node gathers rows of the "table" initializer by input_ids into
                // logits. The initializer's dims are [labels.Length, width], and its element type
                // 1 matches the type the logits output declares.
                var graph = Len(7,
                    Len(1, Str(1, "table"), Str(1, "input_ids"), Str(2, "logits"), Str(4, "Gather")),
                    Str(2, "pii"),
                    Len(5, Int(1, labels.Length), Int(1, width), Int(2, 1), Str(8, "table"), Len(9, raw)),
                    Value(11, "input_ids", 7), Value(11, "attention_mask", 7), Value(11, "token_type_ids", 7),
                    Value(12, "logits", 1, Len(1, Int(1, width))));
                // The graph is prefixed with IR version 8 and an opset import of version 13.
                return [.. Int(1, 8), .. Len(8, Int(2, 13)), .. graph];
            }

            // A tensor of elemType shaped [batch, tokens, ...more].
            private static byte[] Value(int field, string name, int elemType, params byte[][] more) =>
                Len(field, Str(1, name), Len(2, Len(1, Int(1, elemType), Len(2, [Len(1, Str(2, "batch")), Len(1, Str(2, "tokens")), .. more]))));

            /// <summary>
            /// Protobuf base-128 varint: seven bits per byte, lowest group first, with the high bit
            /// set on every byte but the last. For example, 300 becomes 0xAC 0x02.
            /// </summary>
            private static byte[] Varint(ulong v)
            {
                var bytes = new List<byte>();
                for (; v >= 0x80; v >>= 7) bytes.Add((byte)(v | 0x80));
                bytes.Add((byte)v);
                return [.. bytes];
            }

            /// <summary>
            /// Field tag with wire type 0, followed by the value as a varint.
            /// </summary>
            private static byte[] Int(int field, long value) => [.. Varint((ulong)field << 3), .. Varint((ulong)value)];

            private static byte[] Len(int field, params byte[][] parts)
            {
                var body = parts.SelectMany(p => p).ToArray();
                // Field tag with wire type 2, followed by the body's length and then the
                // concatenated parts.
                return [.. Varint(((ulong)field << 3) | 2), .. Varint((ulong)body.Length), .. body];
            }

            private static byte[] Str(int field, string s) => Len(field, Encoding.UTF8.GetBytes(s));
        }
    }
}
