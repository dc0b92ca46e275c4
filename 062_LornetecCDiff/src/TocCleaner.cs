/*
 * Shrinks long table-of-contents leader runs before diffing and restores them in the resulting
 * edit script. Compress replaces each run of more than three dots or ellipses, dashes or
 * underscores with three placeholder chars and records the run with its output index. Decompress
 * walks an edit script over two compressed texts and splices each side's runs back in. It then
 * rediffs equal segments whose runs were expanded, so leaders of different lengths become labelled
 * edits. Substitutions are consumed in list order, which for Compress output is ascending index.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using Lornetec.Collections;
using Lornetec.Utilities.NetStandard.Chars;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.CDiff;

public static class TocCleaner
{
  /// <summary>
  /// Normal covers letters, digits and every char outside the three separator sets.
  /// </summary>
  private enum CharType
  {
    Normal,
    Line,
    Dash,
    Underscore
  }

  private static readonly string LineSeparatorChars = $".{'…'}";
  private static readonly string DashSeparatorChars = CharCode.Dashes.StringConcat();
  private static readonly string UnderscoreSeparatorChars = CharCode.Underscores.StringConcat();

  /// <summary>
  /// E.g. "Intro.......5": the 7 dots become three U+FDD0 at index 5, giving a 9-char string and
  /// one substitution, since 9 + (7 - 3) = 13.
  /// </summary>
  public static (string, List<Substitution>) Compress(string text)
  {
    var comped = new StringBuilder(text.Length);
    var substitutions = new List<Substitution>();

    var buffer = new StringBuilder();
    CharType prevCharType = CharType.Normal;

    foreach (var c in text)
    {
      var charType = DetermineCharType(c);

      if (charType == CharType.Normal && prevCharType == CharType.Normal)
      {
        comped.Append(c);
      }
      else if (charType != CharType.Normal && prevCharType == CharType.Normal || charType == prevCharType)
      {
        buffer.Append(c);
        prevCharType = charType;
      }
      else
      {
        // The run ends on a type change: it is flushed, and the ending char goes straight to the
        // output, its type becoming prevCharType.
        Assert.That(!(prevCharType == charType), "prevCharType != charType");
        var bufferStr = buffer.ToString();
        buffer.Clear();
        CompBuffer(comped, bufferStr, prevCharType, substitutions);
        comped.Append(c);
        prevCharType = charType;
      }
    }

    //finish off last part
    if (buffer.Length != 0)
    {
      var bufferStr = buffer.ToString();
      CompBuffer(comped, bufferStr, prevCharType, substitutions);
    }

    // Each substitution shortens the text by Replaced.Length - 3, which this check adds back.
    Assert.That(
      () => comped.Length + substitutions.Sum(s => s.Replaced.Length - 3) == text.Length,
      $"ToC Compression Failed {comped.Length + substitutions.Sum(s => s.Replaced.Length - 3)} != {text.Length}");

    return (comped.ToString(), substitutions);
  }

  private static CharType DetermineCharType(char c)
  {
    if (char.IsLetterOrDigit(c))
      return CharType.Normal;
    if (c.IsAnyOf(LineSeparatorChars))
      return CharType.Line;
    if (c.IsAnyOf(DashSeparatorChars))
      return CharType.Dash;
    if (c.IsAnyOf(UnderscoreSeparatorChars))
      return CharType.Underscore;
    return default;
  }

  /// <summary>
  /// Each separator type gets its own Unicode noncharacter, so runs of different types never
  /// compare equal in the diff.
  /// </summary>
  private static char GetReplacementSymbol(CharType c)
  {
    switch (c)
    {
      case CharType.Line:
        return '\uFDD0';
      case CharType.Dash:
        return '\uFDD1';
      case CharType.Underscore:
        return '\uFDD2';
      case CharType.Normal:
        Assert.That(false, "normal chars have no replacement");
        return default;
      default:
        Assert.That(false, "unexpected char type in ToCCompression");
        return default;
    }
  }

  /// <summary>
  /// Runs of up to three chars are kept as they are; Index is where the placeholders start in the
  /// compressed output.
  /// </summary>
  private static void CompBuffer(StringBuilder comped, string buffer, CharType charType, ICollection<Substitution> substitutions)
  {
    if (buffer.Length <= 3)
    {
      comped.Append(buffer);
      return;
    }

    var replacementSymbol = GetReplacementSymbol(charType);

    substitutions.Add(new Substitution { Index = comped.Length, Replaced = buffer });
    comped.Append(replacementSymbol, 3);
  }

  public static EditScript Decompress(EditScript edit, IReadOnlyList<Substitution> leftSubstitutions, IReadOnlyList<Substitution> rightSubstitutions)
  {
    // With no substitutions the input script is returned as is; otherwise a new script is built.
    if (!leftSubstitutions.Any() && !rightSubstitutions.Any())
      return edit;

    var lRules = leftSubstitutions.GetEnumerator();
    var rRules = rightSubstitutions.GetEnumerator();
    var lSubIndex = lRules.MoveNext() ? lRules.Current.Index : -1;
    var rSubIndex = rRules.MoveNext() ? rRules.Current.Index : -1;
    var editScript = new EditScript();

    foreach (var em in edit)
    {
      var operation = em.Value;
      (var startI, var startJ) = em.Key;

      int endI;
      int endJ;
      // Spans in compressed coordinates: DelIns and Move use their Del and Ins lengths, Eq its
      // length on both sides.
      if (operation.Op != Op.Eq)
      {
        endI = startI + operation.Del.Length;
        endJ = startJ + operation.Ins.Length;
      }
      else
      {
        endI = startI + operation.Eq.Length;
        endJ = startJ + operation.Eq.Length;
      }

      var edited = false;
      var leftSub = (operation.Op == Op.Eq ? operation.Eq : operation.Del).ToString();
      var offset = startI;
      // Offset is how far compressed positions sit ahead of the growing string, dropping by
      // Replaced.Length-3 per expansion; e.g. startI 10 and 7-char runs at 12 and 20 give relative
      // indexes 2, then 14.
      while (startI <= lSubIndex && lSubIndex < endI)
      {
        // Each placeholder triple must lie wholly inside one operation.
        Assert.That(lSubIndex + 2 < endI, "leftIndex + 2 < leftEnd");
        leftSub = SubstituteReplacer(leftSub, lRules, offset);
        offset -= lRules.Current.Replaced.Length - 3;

        lSubIndex = lRules.MoveNext() ? lRules.Current.Index : -1;
        edited = true;
      }

      var rightSub = (operation.Op == Op.Eq ? operation.Eq : operation.Ins).ToString();
      offset = startJ;
      while (startJ <= rSubIndex && rSubIndex < endJ)
      {
        Assert.That(rSubIndex + 2 < endJ, "rightIndex + 2 < rightEnd");

        rightSub = SubstituteReplacer(rightSub, rRules, offset);
        offset -= rRules.Current.Replaced.Length - 3;

        rSubIndex = rRules.MoveNext() ? rRules.Current.Index : -1;
        edited = true;
      }

      switch (operation)
      {
        case Equal _:
          // Expanded runs can differ between sides, so the segment is rediffed instead of appended
          // as one equal.
          if (edited)
            AppendSubstitutions(editScript, leftSub, rightSub);
          else
            editScript.AppendEqual(leftSub);
          break;

        case DelIns:
          // The incoming DelIns label is replaced by None.
          editScript.AppendDelIns(leftSub, rightSub, DelInsLabel.None);
          break;

        case Move move:
          editScript.AppendMove(leftSub, rightSub, move.Id, null);
          break;

        default:
          throw new InvalidOperationException($"Unknown Operation: {operation}");
      }
    }

    // Every recorded substitution must have been consumed by some operation.
    Assert.That(!lRules.MoveNext(), "Decompression did not substitute all dots");
    Assert.That(!rRules.MoveNext(), "Decompression did not substitute all dots");

    lRules.Dispose();
    rRules.Dispose();

    return editScript;
  }

  /// <summary>
  /// Splices the recorded run over the three placeholder chars found at the rule index minus
  /// offset.
  /// </summary>
  private static string SubstituteReplacer(string subChange, IEnumerator<Substitution> rules, int offset)
  {
    (var ruleIndex, var rulePattern) = rules.Current;
    var relativeIndex = ruleIndex - offset;

    Assert.That(subChange[relativeIndex].IsAnyOf('\uFDD0', '\uFDD1', '\uFDD2'), "ToC Cleaner overwriting non-replacement character");

    return string.Concat(
      subChange.AsSpan(0, relativeIndex), //still original substitution
      rulePattern.AsSpan(), //sub in replacement rule
      subChange.AsSpan(relativeIndex + 3) //finish original
    );
  }

  /// <summary>
  /// Each difference is labelled by its first deleted char, or inserted char when nothing is
  /// deleted: dots or ellipsis give Line, dashes LeadersAndDashes, anything else, underscores
  /// included, ArbitraryDelIns.
  /// </summary>
  private static void AppendSubstitutions(EditScript editScript, string leftSub, string rightSub)
  {
    var validationEdits = SuffixAutomaton.BasicDiffRaw(leftSub, rightSub);
    foreach (var subChange in validationEdits)
    {
      if (subChange.Op == Op.Eq)
      {
        editScript.AppendEqual(subChange.Eq);
        continue;
      }

      Assert.That(subChange.Op == Op.DelIns, "subChange.Op == Op.DelIns");

      var symbol = subChange.Del.Length != 0 ? subChange.Del.ToString().First() : subChange.Ins.ToString().First();

      DelInsLabel label =
        symbol.IsAnyOf(LineSeparatorChars) ? DelInsLabel.Line :
        symbol.IsAnyOf(DashSeparatorChars) ? DelInsLabel.LeadersAndDashes :
        DelInsLabel.ArbitraryDelIns;

      editScript.AppendDelIns(subChange.Del, subChange.Ins, label);
    }
  }
}
