namespace Lornetec.Utilities.NetStandard;

/// <summary>The clock a comparison reads its revision time stamps from.</summary>
public interface ITimeService
{
    /// <summary>The current UTC time as an xsd:dateTime string (the form of w:date), to the second.</summary>
    string GetCurrentUtcTimeString();
}
