namespace Lornetec.ExceptionHandling;

/// <summary>
/// Each client product implements this interface to provide static and dynamic system information of the system environment in which it runs.
/// </summary>
public interface ISystemInfoProvider
{
    string SystemInformation { get; }

    string ExtendedSystemInformation { get; }

    /// <summary>
    /// Returns the system properties as a two-dimensional string array.
    /// </summary>
    string[,] GetSystemInformationPropertyList(); 
}
