/*
 * Result objects for SharePoint operations: a success that can carry a typed Result, a failure
 * carrying an error message, and a cancellation with a fixed message. Static factory methods build
 * each of them. Callers branch on Succeeded, which is false for both failure and cancellation.
 */
namespace Lornetec.Dms.SharePoint;

public class SharePointSuccess : ISharePointResponse
{
    public virtual bool Succeeded => true;
} // class SharePointSuccess

public class SharePointSuccess<T> : SharePointSuccess, ISharePointResponse<T>
{
    public T Result { get; init; }
} // class SharePointSuccess<T>

public class SharePointFailure : ISharePointResponse
{
    public virtual bool Succeeded => false;

    public string ErrorMessage { get; init; } = string.Empty;
} // class SharePointFailure

/// <summary>
/// Adds no members; the generic form lets a failure satisfy ISharePointResponse&lt;T&gt; without
/// carrying any Result.
/// </summary>
public class SharePointFailure<T> : SharePointFailure, ISharePointResponse<T>
{
} // class SharePointFailure<T>

/// <summary>
/// Not derived from SharePointFailure, so a type check for SharePointFailure will not match a
/// cancellation even though Succeeded is false.
/// </summary>
public class SharePointCancelled : ISharePointResponse
{
    public virtual bool Succeeded => false;

    public string ErrorMessage => "Authentication cancelled by user";
} // class SharePointCancelled

public static class SharePointResponses
{
    public static SharePointSuccess Success()
    {
        return new SharePointSuccess();
    }

    public static SharePointSuccess<T> Success<T>(T result)
    {
        return new SharePointSuccess<T>
        {
            Result = result,
        };
    }

    public static SharePointFailure Failure(string errorMessage)
    {
        return new SharePointFailure
        {
            ErrorMessage = errorMessage,
        };
    }

    public static SharePointFailure<T> Failure<T>(string errorMessage)
    {
        return new SharePointFailure<T>
        {
            ErrorMessage = errorMessage,
        };
    }
    public static SharePointCancelled Cancelled()
    {
        return new SharePointCancelled();
    }
} // static class SharePointResponses
