/*
 * Reads the open-after-export preference from the desktop settings provider on each access.
 */
using Lornetec.CompareTool.Configuration;
using Lornetec.Dms.Imanage;

namespace Lornetec.CompareTool.Imanage;

public class ImanageUserSettings(IDesktopSettingsProvider desktopSettingsProvider) : IImanageUserSettings
{
    public bool OpenDocumentAfterExport => desktopSettingsProvider.ImanageOpenDocumentAfterExport;
}
