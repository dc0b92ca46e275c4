using System;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Lornetec.TestUtilities
{
    /// <summary>
    /// Checks that what the C# boundary sends matches a contract file, and can
    /// rewrite that file when the boundary changes on purpose.
    /// </summary>
    /// <remarks>
    /// Each repository's contract project is the single place a boundary is defined.
    /// The .NET services run against it and assert on the files it writes.
    /// The TypeScript services read those same files and fail if anything
    /// they depend on is missing or changed.
    ///
    /// Run a contract test with LORNETEC_UPDATE_CONTRACTS=1 to rewrite the file, then
    /// commit it. Git shows the change where the decision is made, and the TypeScript
    /// tests then pass or fail on whether the change broke a reader.
    /// </remarks>
    public static class ContractFixture
    {
        /// <summary>When set to "1" the test rewrites its file instead of failing.</summary>
        public const string UpdateVariable = "LORNETEC_UPDATE_CONTRACTS";

        private static readonly JsonSerializerOptions WriteOptions = new JsonSerializerOptions
        {
            WriteIndented = true,
            // Slashes stay readable in the skeleton, e.g. /lornetec/api/v1 not \/lornetec\/api\/v1.
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        /// <summary>
        /// The contracts folder. It holds two kinds of file:
        /// one that defines the contract (json-compare-contract.json) and
        /// one that documents the boundary (api.skeleton.json)
        /// </summary>
        /// <remarks>
        /// Three segments back from the project directory to the repository root,
        /// where /contracts/ is now:
        /// SourceTreeLocator.ProjectDir -> src/lornetec-compare-redline-test-harness
        /// .. -> src
        /// .. -> csharp-and-ts-microservices (including git)
        /// .. -> The Lornetec root
        /// Then "contracts"
        /// </remarks>
        public static string Root(string testDirectory)
        {
            var path = Path.Combine(SourceTreeLocator.ProjectDir(testDirectory), "..", "..", "..", "contracts");

            return Path.GetFullPath(path);
        }

        /// <summary>
        /// Null when the file matches, otherwise a message naming the fix.
        /// Null-or-empty reads better than a bare bool at the call site.
        /// </summary>
        /// <remarks>
        /// Raw bytes, so committing with CRLF where the fixture wrote LF fails too.
        /// In that case run the test with the variable set, commit LF, and
        /// add *.json text=eol=lf to .gitattributes so contracts/*.json renormalises.
        /// </remarks>
        public static string Mismatch(string testDirectory, string name, string json, Action<JsonNode> settle = null)
        {
            // A literal JSON null parses to a null node and is rejected here rather than written
            // as a contract.
            var node = JsonNode.Parse(json) ?? throw new ArgumentException("The boundary sent JSON null.", nameof(json));

            // Secrets and per-run values are settled out before anything is compared,
            // as are comment placeholders
            settle?.Invoke(node);

            // Line endings are normalised to LF with one trailing newline, so the output is the
            // same on every platform.
            var text = node.ToJsonString(WriteOptions).ReplaceLineEndings("\n") + "\n";
            // What is the file
            var file = Path.Combine(Root(testDirectory), name);
            // set the file variable to update, if so replace with what we now have
            if (Environment.GetEnvironmentVariable(UpdateVariable) == "1")
            {
                // we're done, the file _is_ the contract now
                Directory.CreateDirectory(Path.GetDirectoryName(file)!);
                File.WriteAllText(file, text);

                // Rewrite mode always reports success, so a run with the variable set cannot catch
                // a mismatch.
                return null;
            }

            if (!File.Exists(file))
            {
                return $"contracts/{name} does not exist. Run the test with {UpdateVariable}=1 and commit the file.";
            }
            // if what we currently have is not the same then give message and run instructions
            if (File.ReadAllText(file).ReplaceLineEndings("\n") != text)
            {
                return $"contracts/{name} is not what the boundary sends now. If the change is meant, run the test with {UpdateVariable}=1, " +
                       $"commit the file, and check the TypeScript tests that read it.\nNow sends:\n{text}";
            }

            return null;
        }
    }
}
