/*
 * Failure reason names; each value comes from nameof and equals its member name, so renaming a
 * member changes the reported string.
 */
namespace Lornetec.Monitoring
{
    public static class MonitoringFailures
    {
        public const string FileTooLarge = nameof(FileTooLarge);
        public const string FileTooLong = nameof(FileTooLong);
        public const string InvalidUrl = nameof(InvalidUrl);
        public const string WrongPass = nameof(WrongPass);
        public const string UnableToReadFile = nameof(UnableToReadFile);
        public const string UnableToDownloadFileFromUrl = nameof(UnableToDownloadFileFromUrl);
    }
}
