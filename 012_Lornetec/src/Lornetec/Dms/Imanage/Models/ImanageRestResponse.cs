namespace Lornetec.Dms.Imanage.Models
{
    /// <summary>
    /// Represents the data of a response from iManage REST API.
    /// </summary>
    /// <typeparam name="T">Type of data.</typeparam>
    public class ImanageRestResponseData<T>
    {
        /// <summary>
        /// Gets the data.
        /// </summary>
        public required T[] Data { get; init; }
    }

    /// <summary>
    /// Represents a response from iManage REST API.
    /// </summary>
    /// <typeparam name="T">Type of data.</typeparam>
    public class ImanageRestResponse<T>
    {
        /// <summary>
        /// Gets the returned response data.
        /// </summary>
        public required T Data { get; init; }
    }
}
