/*
 * Four lock states for Sdt content, SdtLocked through SdtContentLocked.
 */
namespace Lornetec.Docx.Model.Styles.Properties
{
    public enum SdtLockType { SdtLocked, ContentLocked, Unlocked, SdtContentLocked }
}
