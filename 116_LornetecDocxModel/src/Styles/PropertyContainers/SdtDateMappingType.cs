/*
 * Three ways a date maps: as Text, Date or DateTime.
 */
namespace Lornetec.Docx.Model.Styles.PropertyContainers
{
    public enum SdtDateMappingType { Text, Date, DateTime }
}
