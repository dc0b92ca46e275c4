/*
 * Reports whether a path lies under the user's roaming AppData iManage\Work folder, ignoring case.
 * The added separator keeps the folder itself and names such as WorkX from matching, and any
 * exception, such as a null path, gives false.
 */
using System;
using System.IO;

namespace Lornetec.Dms.Imanage
{
    public static class ImanageWorkCacheDetector
    {
        public static bool IsIManageWorkCachePath(string filePath)
        {
            try
            {
                string workCachePath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "iManage", "Work");
                return filePath.StartsWith(workCachePath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }
    }
}
