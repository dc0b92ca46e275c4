namespace Lornetec.Dms.SharePoint;

/// <summary>
/// A SharePoint response that carries a result of type <typeparamref name="T"/> when it succeeds
/// (see <see cref="SharePointSuccess{T}.Result"/>).
/// </summary>
public interface ISharePointResponse<T> : ISharePointResponse
{
}
