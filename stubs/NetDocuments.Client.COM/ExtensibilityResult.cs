// Stand-in for NetDocuments.Client.COM.ExtensibilityResult (the NetDocuments client's COM library is
// not served). Success and exOK are the same outcome under the two names the callers use.
namespace NetDocuments.Client.COM
{
    public enum ExtensibilityResult
    {
        Success = 0,
        exOK = Success,
        Failure = 1,
        Error = 2,
        Cancel = 3,
        Abort = 4,
        TimeOut = 5,
        ErrorNotExists = 6,
        ErrorServer = 7,
        ErrorCouldNotConnect = 8,
        NotSupportedOfflineMode = 9,
    }
}
