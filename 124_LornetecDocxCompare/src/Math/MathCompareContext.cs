using System;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Content.Math;
using Lornetec.Docx.Compare.Diff;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Model;
using Lornetec.Collections;
using Lornetec.CDiff;

namespace Lornetec.Docx.Compare.Math;

/// <summary>
/// Encodes both formula trees against one shared context so that equal characters under equal
/// ancestor paths map to the same code on both sides, which makes the two encodings directly
/// comparable.
/// </summary>
internal class MathCompareContext<T> 
    where T : IDocxContent
{
    private readonly TreeEncoder<T> _leftEncoder;
    private readonly TreeEncoder<T> _rightEncoder;

    public MathCompareContext(T left, T right)
    {
        
        // Create a shared context
        var context = new TreeEncoderContext();
        // Both encoders must share this context; separate contexts would hand out unrelated codes
        // and no substring could ever match across sides.
        _leftEncoder = new TreeEncoder<T>(left, context);
        _rightEncoder = new TreeEncoder<T>(right, context);
    }

    /// <summary>
    /// The left encoder
    /// </summary>
    public TreeEncoder<T> LeftEncoder => _leftEncoder;

    /// <summary>
    /// The right encoder
    /// </summary>
    public TreeEncoder<T> RightEncoder => _rightEncoder;

    /// <summary>
    /// The similarity score of two elements
    /// </summary>
    /// <param name="leftElement">The left element</param>
    /// <param name="rightElement">The right element</param>
    /// <returns>The score. Higher means more likely to correspond </returns>
    public int Score(
        IDocxContent leftElement, IDocxContent rightElement)
    {
        // Elements of different types never correspond, whatever their encodings.
        if (leftElement.GetType() != rightElement.GetType())
        {
            return 0;
        }
        
        // An element that was not encoded, such as skipped run content, scores 0 like a type
        // mismatch.
        if ((LeftEncoder.TryGetStringEncoding(leftElement, out var leftStringEncoding)) &&
            (RightEncoder.TryGetStringEncoding(rightElement, out var rightStringEncoding)))

        {
            // The 1 keeps any same-typed encoded pair above a mismatch even when no characters
            // match, for example empty against empty scores 1 rather than 0.
            return 1 + SuffixAutomaton.RawMatchLength(leftStringEncoding, rightStringEncoding);
        }

        return 0;
    }
}
