/*
 * An empty message class with no members; only its type carries meaning.
 */
namespace Lornetec.CompareTool.SettingsUi.Messages
{
    public class PreviewSettingChangedMessage
    {
    }
}
