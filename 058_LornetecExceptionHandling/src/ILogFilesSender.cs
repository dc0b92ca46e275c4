namespace Lornetec.ExceptionHandling;

/// <summary>
/// This interface is implemented by classes that collective log file informations to a crash report on the server.
/// </summary>
public interface ILogFilesSender
{
    /// <summary>
    /// This has to be called after the crash report is created. It can be that no crash report can be created, e.g. due to an error on
    /// the server side or because the connection is down.
    /// Each client has to implement this methods and upload its log files as a session on top of the crash report.
    /// </summary>
    /// <param name="log">log file</param>
    /// <param name="contentType">optional contentType name; e.g. log/zip</param>
    /// <returns>http status code e.g. 200 = ok</returns>
    int SendLogFile(byte[] log, string contentType);
}
