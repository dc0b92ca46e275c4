/*
 * Places up to two file paths into left and right slots by matching words in their file names. The
 * slots persist in the instance's fields and are never overwritten, so one instance serves one
 * pair of paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.CompareTool.BackgroundWorker;

public class FileNameToParamHeuristic
{
    private string? _filePathRight;
    private string? _filePathLeft;

    /// <summary>
    /// True while the slot is still null or empty, which means it can still be filled.
    /// </summary>
    private bool ContainsFilePathRight => string.IsNullOrEmpty(_filePathRight);
    private bool ContainsFilePathLeft => string.IsNullOrEmpty(_filePathLeft);

    private bool TrySetSide(bool valid, string path, Side side)
    {
        if (!valid)
        {
            return false;
        }

        if (side == Side.Left)
        {
            _filePathLeft = path;
        }
        else
        {
            _filePathRight = path;
        }

        return true;
    }

    /// <summary>
    /// The upper-cased file name is searched for the word anywhere in it, so both "Right.docx" and
    /// "bright.docx" match.
    /// </summary>
    private bool TryAssignRight(string path) =>
        TrySetSide(
            ContainsFilePathRight && path.GetFileName().ToUpperInvariant().ContainsMatchingCase("RIGHT"),
            path, 
            Side.Right);

    private bool TryAssignLeft(string path) =>
        TrySetSide(
            ContainsFilePathLeft && path.GetFileName().ToUpperInvariant().ContainsMatchingCase("LEFT"),
            path,
            Side.Left);
    
    private bool TryAssignOld(string path) =>
        TrySetSide(
            ContainsFilePathLeft && path.GetFileName().ToUpperInvariant().ContainsMatchingCase("OLD"),
            path,
            Side.Left);
    
    private bool TryAssignNew(string path) =>
        TrySetSide(
            ContainsFilePathRight && path.GetFileName().ToUpperInvariant().ContainsMatchingCase("NEW"),
            path,
            Side.Right);
    

    private bool TryAssignFirst(string path) =>
        TrySetSide(ContainsFilePathLeft,path,Side.Left);
    
    private bool TryAssignSecond(string path) =>
        TrySetSide(ContainsFilePathRight,path,Side.Right);
    

    public (string Left, string Right) UseFileNameHeuristic(string?[] paths)
    {
        foreach (var path in paths)
            UseFileNameHeuristics(path);

        return (_filePathLeft, _filePathRight);
    }

    private void UseFileNameHeuristics(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return;
        }

        // The order sets priority: LEFT and RIGHT win over OLD and NEW, and a path with no keyword
        // takes the first free slot, left before right. Any stops at the first mapper that assigns
        // the path. With ["a_new.docx", "b_old.docx"], the first path goes right by NEW and the
        // second goes left by OLD, giving (b_old, a_new).
        var mappers = new List<Func<string, bool>>
        {
            TryAssignLeft,
            TryAssignRight,
            TryAssignOld,
            TryAssignNew,
            TryAssignFirst,
            TryAssignSecond
        };
        mappers.Any(func => func(path));
    }
}
