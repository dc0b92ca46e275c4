/*
 * Gives each file source a display name for user messages.
 */
namespace Lornetec.Dms
{
    public static class FileSourceExtensions
    {
        /// <summary>
        /// The name of the source as users know the product, for messages.
        /// </summary>
        public static string ToFriendlyName(this FileSource source)
        {
            // Names whose display text differs from the member name, such as Imanage shown as
            // iManage, are spelled out. Any other value falls back to ToString, which gives the
            // member name, or the number for an undefined value.
            return source switch
            {
                FileSource.Local => "Local",
                FileSource.Imanage => "iManage",
                FileSource.SharePoint => "SharePoint",
                FileSource.NetDocuments => "NetDocuments",
                FileSource.Text => "Text",
                FileSource.Renvobex => "Renvobex",
                FileSource.Quaritra => "Quaritra",
                FileSource.Worldox => "Worldox",
                FileSource.OneDrive => "OneDrive",
                FileSource.Managed => "Managed",
                _ => source.ToString()
            };
        }
    }
}
