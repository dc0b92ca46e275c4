/*
 * Base of validation outcomes, combined with & (first failure wins) and | (first success wins).
 */
namespace Lornetec.CompareTool.ComparisonInputValidation;

public abstract class InputValidationResult
{
    public abstract bool Succeeded { get; }

    /// <summary>
    /// Returns lhs if it failed, else a failing rhs, else lhs; two successes yield lhs.
    /// </summary>
    public static InputValidationResult operator &(InputValidationResult lhs, InputValidationResult rhs)
    {
        return lhs switch
        {
            InputValidationFailure => lhs,
            _ => rhs is InputValidationFailure ? rhs : lhs
        };
    }

    /// <summary>
    /// Chains fall through failures: fail1 | fail2 | fail3 gives fail3, while success | anything
    /// keeps the success.
    /// </summary>
    public static InputValidationResult operator |(InputValidationResult lhs, InputValidationResult rhs)
    {
        return lhs switch
        {
            // orElse semantics
            InputValidationFailure => rhs,
            _ => lhs
        };
    }
}
