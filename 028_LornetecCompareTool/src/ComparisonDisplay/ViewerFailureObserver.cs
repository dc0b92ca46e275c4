namespace Lornetec.CompareTool.ComparisonDisplay
{
    /// <summary>
    /// Shared record of the last viewer crash: the browser host stores the console message that
    /// reported it.
    /// </summary>
    public class ViewerFailureObserver
    {
        public string? Error { get; set; }
    }
}
