/*
 * Produces anonymized copies of a pair of Word documents while keeping where they differ. The main
 * body text of both sides is diffed: equal stretches get the same random characters on both sides,
 * and changed stretches get different ones. All other text, selected attributes, chart labels,
 * field instructions and bookmark names go through one word map shared by both documents, so the
 * same input gets the same output, and every string keeps its length. The packages are then
 * stripped of metadata relationships, external targets and unreachable parts. Images become black
 * placeholders, and embedded Word documents are processed recursively in pairs matched by part
 * name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using Lornetec.CDiff;
using Lornetec.Collections;
using Lornetec.Culture;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Opc;
using Lornetec.Xml;

namespace Lornetec.Docx.Processor;

/// <summary>
/// Apart from the temp file factory all work is static, and the only shared mutable state is the
/// static random generator that every randomizing helper draws from.
/// </summary>
public class Obfuscator
{
  private readonly ITempFileFactory tempFileFactory;

  /// <summary>
  /// Used only to load the black replacement images from embedded resources.
  /// </summary>
  private static readonly Assembly assembly = typeof(Obfuscator).Assembly;
  private static readonly Random random = new Random(444);

  /// <summary>
  /// Relationships of these types are dropped by ToOpcPackage together with their target parts,
  /// unless the target is an InkML part.
  /// </summary>
  private static readonly string[] unmeaningfulRelationshipTypes =
  {
    "http://schemas.openxmlformats.org/package/2006/relationships/metadata/core-properties",
    "http://schemas.openxmlformats.org/officeDocument/2006/relationships/extended-properties",
    "http://schemas.openxmlformats.org/officeDocument/2006/relationships/custom-properties",
    "http://schemas.openxmlformats.org/package/2006/relationships/metadata/thumbnail",
    "http://schemas.openxmlformats.org/officeDocument/2006/relationships/customXml",
    "http://schemas.microsoft.com/office/2011/relationships/people",
    "http://schemas.microsoft.com/office/2011/relationships/webextensiontaskpanes",
    "http://schemas.microsoft.com/office/2019/05/relationships/documenttasks",
    "http://schemas.microsoft.com/office/2020/02/relationships/classificationlabels",
    "http://schemas.openxmlformats.org/package/2006/relationships/digital-signature/origin",
  };

  private static readonly XName inkmlTraceName = XNamespace.Get("http://www.w3.org/2003/InkML") + "trace";

  /// <summary>
  /// Internal targets of these types may be embedded documents; GetParts collects the Word ones for
  /// recursive processing and blanks all others.
  /// </summary>
  private static readonly string[] alsoAvailableRelationshipTypes =
  {
    "http://schemas.openxmlformats.org/officeDocument/2006/relationships/aFChunk",
    "http://schemas.openxmlformats.org/officeDocument/2006/relationships/package",
    "http://schemas.openxmlformats.org/officeDocument/2006/relationships/oleObject",
  };

  /// <summary>
  /// A single space byte, written over embedded parts that are not Word documents.
  /// </summary>
  private static readonly byte[] EmptyPart = " "u8.ToArray();

  private static readonly HashSet<string> reference = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
  {
    "REF", "PAGEREF", "NOTEREF", "STYLEREF", "TOC", "TOA", "INDEX", "SEQ", "PAGE", "NUMPAGES", "SECTION", "SECTIONPAGES",
    "DATE", "TIME", "CREATEDATE", "SAVEDATE", "PRINTDATE", "FORMTEXT", "FORMCHECKBOX", "FORMDROPDOWN", "LISTNUM",
    "AUTONUM", "AUTONUMLGL", "AUTONUMOUT", "SYMBOL", "MERGEFIELD", "DOCPROPERTY", "DOCVARIABLE", "=",
  };

  /// <summary>
  /// Matches a lone "=" or the first run free of whitespace, backslash, quote and "="; for " REF
  /// bm1 \h" it matches "REF" at index 1.
  /// </summary>
  private static readonly Regex FieldNameRegex = new Regex(@"=|[^\s\\""=]+");
  private static readonly Regex SwitchedArgumentRegex = new Regex(@"\\[*#@]\s*(""[^""]*""|\S+)|\\.");
  /// <summary>
  /// The name after a leading REF, PAGEREF or NOTEREF, or after a \b switch, without an opening
  /// quote; in "REF bm1 \h" only "bm1" matches.
  /// </summary>
  private static readonly Regex ReferenceRegex = new Regex(@"(?<=^\s*(REF|PAGEREF|NOTEREF)\s+""?|\\b\s+""?)[^\s""\\]+", RegexOptions.IgnoreCase);

  private static readonly HashSet<string> switches = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "IF", "COMPARE" };

  /// <summary>
  /// A quoted number such as "-1.5", quotes included.
  /// </summary>
  private static readonly Regex NumberRegex = new Regex(@"""[-+]?[\d.]+""");

  /// <summary>
  /// Run text, deleted run text, math text and DrawingML text; GetText and SetText visit these in
  /// the same document order, which is what lets SetText put text back where it came from.
  /// </summary>
  private static readonly XName[] allTextNames = { XNames.W.t, XNames.W.delText, XNames.M.t, XNames.A.Text };

  public Obfuscator(ITempFileFactory tempFileFactory)
  {
    this.tempFileFactory = tempFileFactory;
  }

  /// <summary>
  /// Reads both files, processes them as a pair and writes the results to new temporary files named
  /// left.docx and right.docx, returning their paths.
  /// </summary>
  public (FilePath LeftPath, FilePath RightPath) Run(FilePath leftPath, FilePath rightPath)
  {
    (byte[] leftBytes, byte[] rightBytes) = Run(FileUtils.ReadBytesOfFileWithoutLock((string)leftPath), FileUtils.ReadBytesOfFileWithoutLock((string)rightPath));
    return (
      tempFileFactory.FromBytes("left.docx", leftBytes).FilePath,
      tempFileFactory.FromBytes("right.docx", rightBytes).FilePath
    );
  }

  private static (byte[] LeftBytes, byte[] RightBytes) Run(byte[] leftBytes, byte[] rightBytes)
  {
    using var leftDocument = OpenTransitionalDocument(leftBytes);
    using var rightDocument = OpenTransitionalDocument(rightBytes);
    // Work happens on deep clones; originals and clones are all disposed when the method returns.
    using var left = (DocxDocument)leftDocument.Clone(true);
    using var right = (DocxDocument)rightDocument.Clone(true);
    var mapping = new Dictionary<string, string>();
    ObfuscateMainDocument(left, right);
    // Memoizing wrapper: the first sighting of a text picks a random replacement of equal length,
    // and later sightings in either document reuse it.
    ObfuscateAllText(left, text => mapping.TryGetValue(text, out string? result) ? result : mapping[text] = ObfuscateWord(text));
    ObfuscateAllText(right, text => mapping.TryGetValue(text, out string? result) ? result : mapping[text] = ObfuscateWord(text));
    using var l = ToOpcPackage(left);
    using var r = ToOpcPackage(right);
    ObfuscateParts(l, r);
    return (l.ToArray(), r.ToArray());
  }

  /// <summary>
  /// A strict-schema document is converted and the strict original disposed, so the caller always
  /// receives exactly one document to dispose.
  /// </summary>
  private static DocxDocument OpenTransitionalDocument(byte[] bytes)
  {
    DocxDocument document = DocxDocument.Open(bytes, false);
    if (!document.IsStrictSchema)
    {
      return document;
    }

    DocxDocument transitionalDocument = document.ToTransitionalSchema();
    document.Dispose();
    return transitionalDocument;
  }

  /// <summary>
  /// Serializes the document and reopens it as a package for relationship-level edits; the caller
  /// disposes the returned package.
  /// </summary>
  private static OpcPackage ToOpcPackage(DocxDocument document)
  {
    using var stream = new MemoryStream(document.GetDocumentByteArray(), false);
    var package = OpcPackage.Open(stream);

    var externalRelationshipPartsToDelete = new List<OpcPartName>();
    // AllRelationships returns an array, so relationships can be deleted and re-added inside this
    // loop.
    foreach ((OpcRelationshipSource source, OpcRelationship relationship) in AllRelationships(package))
    {
      if (relationship.TargetMode == OpcTargetMode.External)
      {
        // External targets keep their id and type, so r:id references in the XML still resolve,
        // but point to a fixed placeholder; deleting and re-adding is how the target is changed.
        const string placeholderFilePath = "about:blank";
        package.DeleteRelationship(source, relationship.Id);
        package.AddRelationship(source, relationship.Id, relationship.RelationshipType, placeholderFilePath, OpcTargetMode.External);
        continue;
      }

      if (IsUnmeaningfulRelationship(package, relationship))
      {
        package.DeleteRelationship(source, relationship.Id);
        // Target parts are collected and deleted after the loop; DeleteUnreferencedParts then
        // removes whatever else became unreachable.
        if (relationship.ResolvedPartName is { } name) externalRelationshipPartsToDelete.Add(name);
      }
    }

    foreach (OpcPartName name in externalRelationshipPartsToDelete) package.TryDeletePart(name);

    DeleteUnreferencedParts(package);

    return package;
  }

  /// <summary>
  /// Pairs each relationship with its source: the package itself first, then each part in package
  /// order.
  /// </summary>
  private static (OpcRelationshipSource Source, OpcRelationship Relationship)[] AllRelationships(OpcPackage package)
  {
    return Enumerable.Prepend(package.Parts.Select(part => OpcRelationshipSource.ForPart(part.Name)), OpcRelationshipSource.Package)
      .SelectMany(source => package.GetRelationships(source).Select(relationship => (source, relationship)))
      .ToArray();
  }

  /// <summary>
  /// True when the type is listed and the target is missing or not InkML; an InkML target keeps the
  /// relationship.
  /// </summary>
  private static bool IsUnmeaningfulRelationship(OpcPackage package, OpcRelationship relationship)
  {
    return unmeaningfulRelationshipTypes.Any(relationship.TypeMatches)
      && (relationship.ResolvedPartName is not { } name
        || !package.TryGetPart(name, out var part)
        || part.ContentType != "application/inkml+xml");
  }

  /// <summary>
  /// Depth-first walk from the package relationships over internal targets that exist; visited
  /// stops cycles. Parts never reached are deleted, e.g. an image whose only relationship was
  /// removed in ToOpcPackage.
  /// </summary>
  private static void DeleteUnreferencedParts(OpcPackage package)
  {
    var visited = new HashSet<OpcPartName>();
    var stack = new Stack<OpcRelationshipSource>(new[] { OpcRelationshipSource.Package });
    while (stack.TryPop(out var source))
    {
      foreach (var relationship in package.GetRelationships(source))
      {
        if (relationship.TargetMode == OpcTargetMode.Internal
          && relationship.ResolvedPartName is { } name
          && package.TryGetPart(name, out _)
          && visited.Add(name))
        {
          stack.Push(OpcRelationshipSource.ForPart(name));
        }
      }
    }

    foreach (OpcPart part in package.Parts.Where(part => !visited.Contains(part.Name)))
    {
      package.TryDeletePart(part.Name);
    }
  }

  /// <summary>
  /// Embedded Word documents are paired by part name and sent through the byte-level Run, so nested
  /// pairs are diffed like the outer pair. A left-only part is paired with itself and only the left
  /// output is written; a right-only part likewise keeps only the right output.
  /// </summary>
  private static void ObfuscateParts(OpcPackage left, OpcPackage right)
  {
    Dictionary<OpcPartName, byte[]> lefts = GetParts(left);
    Dictionary<OpcPartName, byte[]> rights = GetParts(right);

    foreach ((OpcPartName name, byte[] l) in lefts)
    {
      bool hasRight = rights.Remove(name, out byte[]? r);
      (byte[] leftBytes, byte[] rightBytes) = Run(l, r ?? l);
      ReplacePart(left, name, leftBytes);
      if (hasRight)
      {
        ReplacePart(right, name, rightBytes);
      }
    }

    foreach ((OpcPartName name, byte[] r) in rights)
    {
      (_, byte[] obfuscated) = Run(r, r);
      ReplacePart(right, name, obfuscated);
    }
  }

  /// <summary>
  /// Returns the bytes of embedded Word documents keyed by part name, stored once per name even if
  /// several relationships point to it; other targets of these types are overwritten with EmptyPart
  /// here.
  /// </summary>
  private static Dictionary<OpcPartName, byte[]> GetParts(OpcPackage package)
  {
    var result = new Dictionary<OpcPartName, byte[]>();
    foreach ((OpcRelationshipSource _, OpcRelationship relationship) in AllRelationships(package))
    {
      if (relationship.TargetMode != OpcTargetMode.Internal || !alsoAvailableRelationshipTypes.Any(relationship.TypeMatches))
        continue;
      if (relationship.ResolvedPartName is not { } name || !package.TryGetPart(name, out var part))
        continue;
      if (part.ContentType.Contains("wordprocessingml.document", StringComparison.OrdinalIgnoreCase))
      {
        using Stream stream = part.OpenRead();
        using var memoryStream = new MemoryStream();
        stream.CopyTo(memoryStream);
        result[name] = memoryStream.ToArray();
      }
      else
      {
        ReplacePart(package, name, EmptyPart);
      }
    }

    return result;
  }

  private static void ReplacePart(OpcPackage package, OpcPartName name, byte[] bytes)
  {
    using var stream = new MemoryStream(bytes, false);
    package.ReplacePart(name, stream);
  }

  /// <summary>
  /// Both bodies are flattened to text and diffed. Each equal stretch is randomized once and
  /// appended to both sides, while deleted and inserted stretches get separate random text. SetText
  /// writes the results back, which works because every replacement is as long as the text it
  /// replaces.
  /// </summary>
  private static void ObfuscateMainDocument(DocxDocument left, DocxDocument right)
  {
    string leftText = GetText(left.MainDocxPart.XRoot);
    string rightText = GetText(right.MainDocxPart.XRoot);
    EditScript diff = SuffixAutomaton.BasicDiff(leftText, rightText);
    var result = new EditScript();
    foreach (ISkipListNode<Key, Operation> node in diff)
    {
      switch (node.Value)
      {
        case Equal equal:
          // AppendEqual gives both sides the same string, so unchanged text stays unchanged
          // between the outputs.
          result.AppendEqual(GetString(equal.Eq));
          break;
        case DelIns delins:
          string leftString = GetString(delins.Del);
          string rightString = GetString(delins.Ins);
          // If both sides get the same random text, the change would disappear from the diff.
          // To prevent that, mutate one of the characters.
          if (rightString == leftString)
          {
            rightString = ObfuscateCharacter(rightString);
          }

          result.AppendDelIns(leftString, rightString);
          break;
        default:
          // Only Equal and DelIns operations are expected from the diff.
          throw new InvalidOperationException($"unexpected operation: {node.Value}");
      }
    }

    SetText(left.MainDocxPart.XRoot, result.LeftText());
    SetText(right.MainDocxPart.XRoot, result.RightText());
    ObfuscateCredentials(left.MainDocxPart.XRoot);
    ObfuscateCredentials(right.MainDocxPart.XRoot);
  }

  /// <summary>
  /// For each XML part with a root: text outside the main part is rewritten through the shared
  /// mapping. Attributes, chart labels and field instructions are then rewritten everywhere. InkML
  /// traces and o:gfxdata are removed and related images replaced before the part is flushed.
  /// </summary>
  private static void ObfuscateAllText(DocxDocument document, Func<string, string> obfuscate)
  {
    IEnumerable<DocxPart> parts = document.AllXmlParts();
    foreach (DocxPart part in parts)
    {
      var root = part.XRoot;
      if (root is null)
        continue;
      // Main-part text was already rewritten by the diff pass and is left alone here.
      if (part != document.MainDocxPart)
        ObfuscateText(root, obfuscate);
      ObfuscateAttributesAndElements(root, obfuscate);
      ObfuscateReferences(root, obfuscate);

      root.Descendants(inkmlTraceName).Remove();
      root.Descendants().Attributes(XNames.O.gfxdata).Remove();
      ReplaceImagesWithBlack(part);
      // flush the changed document to the OpcPart so the raw OOXML XML is reflected in the archive
      part.Flush();
    }
  }

  /// <summary>
  /// A part's whole text is one mapping key, so a part with identical text in both documents gets
  /// identical output in both.
  /// </summary>
  private static void ObfuscateText(XElement root, Func<string, string> obfuscate)
  {
    SetText(root, obfuscate(GetText(root)));
    ObfuscateCredentials(root);
  }

  /// <summary>
  /// Keeps whitespace and replaces every other character with a random printable ASCII character,
  /// codes 33 to 126. "ab c" becomes two random characters, the same space, then one more.
  /// </summary>
  private static string ObfuscateWord(string text)
  {
    return new string(text.Select(c => char.IsWhiteSpace(c) ? c : (char)random.Next(33, 127)).ToArray());
  }

  /// <summary>
  /// Shifts the first non-whitespace character by one within codes 33 to 126, wrapping around; text
  /// of only whitespace comes back unchanged.
  /// </summary>
  private static string ObfuscateCharacter(string text)
  {
    char[] characters = text.ToCharArray();
    int index = Array.FindIndex(characters, c => !char.IsWhiteSpace(c));
    if (index >= 0)
    {
      // 'A' (65) gives 33 + (32 + 1) % 94 = 66, i.e. 'B'; '~' (126) gives 33 + 94 % 94 = 33, i.e.
      // '!'.
      characters[index] = (char)(33 + (characters[index] - 33 + 1) % 94);
    }

    return new string(characters);
  }

  private static string GetString(StringBuilder text)
  {
    return new string(Enumerable.Range(0, text.Length)
      .Select(index => text[index])
      .Select(c => char.IsWhiteSpace(c) ? c : (char)random.Next(33, 127))
      .ToArray());
  }

  /// <summary>
  /// Values are joined in document order with nothing inserted between elements.
  /// </summary>
  private static string GetText(XElement xml)
  {
    string result = string.Concat(xml.Descendants(allTextNames).Select(t => t.Value));
    return result;
  }

  /// <summary>
  /// Each text element takes as many characters as its current value has; for elements "ab" and "c"
  /// and text "xyz" the result is "xy" and "z". The assertions fail if text is shorter or longer
  /// than the elements' total.
  /// </summary>
  private static void SetText(XElement xml, string text)
  {
    using IEnumerator<char> enumerator = text.GetEnumerator();
    foreach (XElement t in xml.Descendants(allTextNames))
    {
      var value = new StringBuilder();
      // MoveNext runs once per old character, lazily as the loop proceeds; false means the new
      // text ran out.
      foreach (bool canContinue in t.Value.Select(_ => enumerator.MoveNext()))
      {
        Assert.That(canContinue, nameof(canContinue));
        value.Append(enumerator.Current);
      }

      t.Value = value.ToString();
    }

    Assert.That(!enumerator.MoveNext(), "didn't exhaust all characters");
  }

  /// <summary>
  /// Overwrites every image part related to this part with a black image of matching format.
  /// </summary>
  private static void ReplaceImagesWithBlack(DocxPart part)
  {
    foreach (var relatedPart in part.RelatedParts.Where(p => p.IsImagePart))
    {
      using var stream = GetImageResource(relatedPart);
      relatedPart.FeedData(stream);
    }
  }

  /// <summary>
  /// Picks the resource by content type, with PNG for unknown types; the assertion fails if the
  /// resource is not embedded.
  /// </summary>
  private static Stream GetImageResource(DocxPart part)
  {
    Assert.That(part.IsImagePart, nameof(part.IsImagePart));
    string suffix = part.ContentType switch
    {
      "image/bmp" => "black.bmp",
      "image/emf" => "black.emf",
      "image/x-emf" => "black.emf",
      "image/gif" => "black.gif",
      "image/jpeg" => "black.jpg",
      "image/jpg" => "black.jpg",
      "image/png" => "black.png",
      "image/tiff" => "black.tif",
      "image/tif" => "black.tif",
      "image/svg+xml" => "black.svg",
      "image/vnd.ms-photo" => "black.wdp",
      "image/webp" => "black.webp",
      "image/wmf" => "black.wmf",
      "image/x-wmf" => "black.wmf",
      _ => "black.png",
    };
    return assembly.GetManifestResourceStream($"Lornetec.Docx.Processor.Resources.Images.{suffix}").AssertNotNull();
  }

  private static void ObfuscateCredentials(XElement xml)
  {
    // Every author gets the same value, so different reviewers can no longer be told apart.
    foreach (var element in xml.Descendants().SelectMany(d => d.Attributes(XNames.W.author)))
    {
      element.SetValue("User, Anonymous");
    }

    foreach (var element in xml.Descendants().SelectMany(d => d.Attributes(XNames.W.initials)))
    {
      element.SetValue("AU");
    }
  }

  /// <summary>
  /// Hyperlinks lose their r:id, field data is removed, and simple-field instructions are rewritten
  /// in place. Complex-field instructions that are split over runs are rewritten as one string.
  /// </summary>
  private static void ObfuscateReferences(XElement xml, Func<string, string> obfuscate)
  {
    // Delete the r:id attributes of hyperlinks
    xml.Descendants(XNames.W.hyperlink).Attributes(XNames.R.id).Remove();

    // delete all data related to field values
    xml.Descendants(XNames.W.fldData).Remove();

    // Obfuscate simple-field instructions (w:fldSimple/@w:instr)
    foreach (var instruction in xml.Descendants(XNames.W.fldSimple).Attributes(XNames.W.instr))
    {
      instruction.Value = ObfuscateFieldInstruction(new[] { instruction.Value }, obfuscate)[0];
    }

    // Obfuscate complex-field instructions (w:fldChar begin ... separate instructions ... end)
    var fieldStack = new Stack<List<XElement>?>();
    foreach (var element in xml.Descendants().Where(e => e.Name.IsAnyOf(XNames.W.fldChar, XNames.W.instrText, XNames.W.delInstrText)).ToList())
    {
      if (element.Name != XNames.W.fldChar)
      {
        // instrText / delInstrText content. Inside a field's instruction it is collected and rewritten once the
        // instruction is complete; otherwise it is obfuscated on its own.
        if (fieldStack.TryPeek(out var instructions) && instructions is not null)
        {
          instructions.Add(element);
        }
        else
        {
          // Instruction text outside any field, or inside a field result, is replaced whole
          // through the mapping.
          element.Value = obfuscate(element.Value);
        }

        continue;
      }

      switch (element.Attribute(XNames.W.fldCharType)?.Value)
      {
        case "begin":
          // A new field, possibly nested in another field's instruction, starts its own list.
          fieldStack.Push(new List<XElement>());
          break;
        case "separate":
          // The `separate` char ends the field's instruction.
          if (fieldStack.TryPop(out var first))
          {
            // Rewrites the list collected since begin; a separate char with an empty stack is
            // ignored.
            ObfuscateFieldInstructionElements(first, obfuscate);
            fieldStack.Push(null); // -> this is the "result" part of the field, not collected
          }

          break;
        case "end":
          // Pops either an instruction list, when the field had no separate char, or the null
          // pushed at separate, which the helper skips.
          if (fieldStack.TryPop(out var last))
          {
            ObfuscateFieldInstructionElements(last, obfuscate);
          }

          break;
      }
    }

    // Truncated documents may leave fields open, their instructions have to be obfuscated as well.
    foreach (var instructions in fieldStack)
    {
      // Null entries, fields already in their result, are skipped by the helper.
      ObfuscateFieldInstructionElements(instructions, obfuscate);
    }
  }

  /// <summary>
  /// Null marks a field result, which has nothing to rewrite.
  /// </summary>
  private static void ObfuscateFieldInstructionElements(List<XElement>? instructions, Func<string, string> obfuscate)
  {
    if (instructions is null)
    {
      return;
    }

    // Rewritten values are assigned back to the same elements in order.
    string[] values = ObfuscateFieldInstruction(instructions.Select(i => i.Value).ToArray(), obfuscate);
    foreach ((XElement element, string value) in EnumerableExtensions.Zip(instructions, values))
    {
      element.Value = value;
    }
  }

  /// <summary>
  /// Obfuscates (the parts of) a field instruction, i.e. a field code such as
  /// `REF replaced_RbXcDa \h` or `MERGEFIELD replaced_CyAb`, while retaining the original
  /// word lengths and keeping the resulting instruction parseable by Word.
  /// </summary>
  /// <param name="instructions">The instruction texts of the field (the elements that make up its instruction part).</param>
  /// <param name="obfuscate">A function that maps words to the same obfuscated words consistently (like texts).</param>
  /// <returns>The replacement texts (one per element in <paramref name="instructions"/>).</returns>
  private static string[] ObfuscateFieldInstruction(string[] instructions, Func<string, string> obfuscate)
  {
    // Joining lets a name split over elements, e.g. "REF b" and "m1 \h", be handled as one
    // instruction.
    string text = string.Concat(instructions);
    Match whole = FieldNameRegex.Match(text);
    if (whole.Value.Equals("HYPERLINK", StringComparison.OrdinalIgnoreCase))
    {
      // These may contain all kinds of references (and thus arbitrary text), however they are rather uninteresting with
      // respect to change detection, so they get replaced by a fixed instruction.
      return instructions.Select((_, index) => index == 0 ? "HYPERLINK \\l www.lornetec.com" : "").ToArray();
    }

    // the part of the instruction that is not the (`=`/`HYPERLINK`/...) field name
    var restStart = whole.Index + whole.Length;
    // The field name itself is kept; for " MERGEFIELD Name \* MERGEFORMAT" only "Name" changes,
    // because the switch and its argument are masked.
    text = reference.Contains(whole.Value)
      // for these only the bookmark names after REF/PAGEREF/NOTEREF or a `\b` switch are obfuscated
      ? ReferenceRegex.Replace(text, match => ObfuscateFieldName(match.Value, obfuscate))
      : text[..restStart]
      // for all other fields the arguments are obfuscated, the switches are kept
      + ObfuscateTokens(text[restStart..], switches.Contains(whole.Value), obfuscate);

    // Split the text back into the original parts; the obfuscation above keeps the length of the text.
    int offset = 0;
    string[] result = new string[instructions.Length];
    // For parts "REF b" and "m1 \h" the lengths are 5 and 5, so the rewritten text is cut at 0..5
    // and 5..10; this relies on every rewrite above keeping the length.
    for (int i = 0; i < instructions.Length; i++)
    {
      result[i] = text[offset..(offset + instructions[i].Length)];
      offset += instructions[i].Length;
    }

    return result;
  }

  /// <summary>
  /// Obfuscates the letters, digits and non-ASCII characters of a text, except for switches with their arguments and,
  /// if <paramref name="placeholders"/> is set, numbers, while retaining the original length.
  /// </summary>
  private static string ObfuscateTokens(string text, bool placeholders, Func<string, string> obfuscate)
  {
    string obfuscated = obfuscate(text);
    char[] result = text.ToCharArray();
    bool[] mask = new bool[text.Length];
    // Switch regions and, for IF/COMPARE, quoted numbers are marked in mask and kept verbatim.
    MatchCollection switchedArguments = SwitchedArgumentRegex.Matches(text);
    IEnumerable<Match> numbers = placeholders ? NumberRegex.Matches(text) : Enumerable.Empty<Match>();
    foreach (Match match in switchedArguments.Concat(numbers))
    {
      Array.Fill(mask, true, match.Index, match.Length);
    }

    bool quoted = false;
    for (int i = 0; i < result.Length; i++)
    {
      char c = result[i];
      // Tracks whether position i is inside quotes; quotes inside masked regions don't toggle it.
      quoted ^= c == '"' && !mask[i];
      // Kept: masked characters, digits outside quotes when placeholders is set, and ASCII
      // characters that are neither letters nor digits.
      if (mask[i] || placeholders && !quoted && char.IsAsciiDigit(c) || !char.IsAsciiLetterOrDigit(c) && char.IsAscii(c))
      {
        continue;
      }

      result[i] = (char)(char.IsAsciiDigit(c) ? '0' + obfuscated[i] % 10 : 'a' + obfuscated[i] % 26);
    }

    return new string(result);
  }

  /// <summary>
  /// Obfuscates a field name/bookmark name/target while retaining it being a valid target.
  /// </summary>
  private static string ObfuscateFieldName(string name, Func<string, string> obfuscate)
  {
    // "_"-prefixed names are generated by applications and stay as they are
    if (name.StartsWith('_')) return name;
    // Lowercasing the key makes names differing only in case map to the same letters; underscores
    // and digits stay, so "MyBm_2" keeps '_' and '2' at positions 4 and 5.
    string mask = obfuscate(name.ToLowerInvariant());
    return new string(name.Select((c, index) => c == '_' || char.IsAsciiDigit(c) ? c : (char)('a' + mask[index] % 26)).ToArray());
  }

  /// <summary>
  /// Runs over a snapshot of the part, root included. Each attribute is checked against the
  /// reference, plain and placeholder rules in that order, and only the first match applies.
  /// </summary>
  private static void ObfuscateAttributesAndElements(XElement xml, Func<string, string> obfuscate)
  {
    foreach (var element in xml.DescendantsAndSelf().ToList())
    {
      foreach (XAttribute attribute in element.Attributes())
      {
        if (IsReferenceAttribute(attribute)) attribute.Value = ObfuscateFieldName(attribute.Value, obfuscate);
        else if (IsObfuscatableAttribute(attribute)) attribute.Value = obfuscate(attribute.Value);
        else if (IsPlaceholderContainingAttribute(attribute)) attribute.Value = ObfuscateTokens(attribute.Value, true, obfuscate);
      }

      // Chart values that are not numbers are text.
      if (element.Name.IsAnyOf(XNames.C.v, XNames.CX.v, XNames.CX.pt) && !double.TryParse(element.Value, NumberStyles.Float,CultureInfo.InvariantCulture, out _))
      {
        element.Value = obfuscate(element.Value);
      }
    }
  }

  /// <summary>
  /// Attributes whose whole value goes through the mapping wherever they occur; unqualified names
  /// match only attributes without a namespace.
  /// </summary>
  private static readonly XName[] obfuscatableAttributes =
  {
    XNames.DMLUnprefixed.descr, XNames.DMLUnprefixed.title, XNames.VMLUnprefixed.alt, XNames.O.title, (XName)"href", XNames.O.href,
    (XName)"src", (XName)"string", (XName)"tooltip", XNames.W.tooltip, XNames.W.displayText, XNames.W.value, XNames.W.ed,
    XNames.O.suggestedsigner, XNames.O.suggestedsigner2, XNames.O.suggestedsigneremail, (XName)"signinginstructions",
    (XName)"userId", (XName)"userName",
  };

  private static bool IsReferenceAttribute(XAttribute attribute)
  {
    XElement element = attribute.Parent!;
    // hyperlink targets within the document refer to bookmarks
    if (attribute.Name == XNames.W.anchor)
    {
      return true;
    }

    // _Ref/_GoBack bookmarks get matched with the `w:anchor` / `REF` usages within the document
    if (attribute.Name == XNames.W.name && element.Name == XNames.W.bookmarkStart) return true;
    // form field names (`w:ffData/w:name/@w:val`)
    return attribute.Name == XNames.W.val && element.Name == XNames.W.name && element.Parent.Name == XNames.W.ffData;
  }

  private static bool IsPlaceholderContainingAttribute(XAttribute attribute)
  {
    XElement element = attribute.Parent!;
    return attribute.Name == XNames.W.val
      // masked format text, i.e. `%1` in "text%1 text'
      && element.Name == XNames.W.lvlText
      // ... but not for the bullet type (i.e. '●' character, not placeholder text)
      && element.Parent?.Element(XNames.W.numFmt)?.Attribute(XNames.W.val)?.Value != "bullet"
    ;
  }

  /// <summary>
  /// True for listed attribute names anywhere, w:val on the listed elements or on a text form
  /// field's w:default, and an unqualified name on docPr or cNvPr in any namespace.
  /// </summary>
  private static bool IsObfuscatableAttribute(XAttribute attribute)
  {
    XElement element = attribute.Parent!;
    return obfuscatableAttributes.Contains(attribute.Name)
      || attribute.Name == XNames.W.val
        && (obfuscatableAttributesWithValues.Contains(element.Name) || element.Name == XNames.W.@default && element.Parent.Name == XNames.W.textInput)
      // names of drawings and pictures
      || attribute.Name == "name" && element.Name.LocalName is "docPr" or "cNvPr"
    ;
  }

  private static readonly XName[] obfuscatableAttributesWithValues = { XNames.W.docVar, XNames.W.listEntry, XNames.W.helpText, XNames.W.statusText, XNames.W.alias, XNames.W.tag, XNames.W.tblCaption, XNames.W.tblDescription, XNames.W.attr, XNames.W.connectString, XNames.W.query, XNames.W.udl, XNames.W.table };
}
