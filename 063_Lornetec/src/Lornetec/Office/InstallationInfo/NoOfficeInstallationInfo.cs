/*
 * Represents the case where no Office install was detected; OfficeInstallationFinder returns it
 * when every probe comes back null. Callers must check Available first, because each other
 * property throws OfficeInstallNotFoundException on every access. ToString returns a plain
 * message, so the object can still be logged.
 */
namespace Lornetec.Office.InstallationInfo
{
    internal class NoOfficeInstallationInfo : IOfficeInstallationInfo
    {
        public bool Available => false;

        public string ProductName => throw new OfficeInstallNotFoundException("No Office installation was found.", "No Office installation was found.");

        public System.Version Version => throw new OfficeInstallNotFoundException("No Office installation was found.", "No Office installation was found.");

        public string InstallPath => throw new OfficeInstallNotFoundException("No Office installation was found.", "No Office installation was found.");

        public OfficeInstallArch InstallArch => throw new OfficeInstallNotFoundException("No Office installation was found.", "No Office installation was found.");

        public OfficeInstallType InstallType => throw new OfficeInstallNotFoundException("No Office installation was found.", "No Office installation was found.");

        public override string ToString() => "No Office installation was found.";
    }
}
