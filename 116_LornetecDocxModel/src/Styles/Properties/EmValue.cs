/*
 * Five mark options: none, dot, comma, circle or under-dot.
 */
namespace Lornetec.Docx.Model.Styles.Properties
{
    public enum EmValue { None, Dot, Comma, Circle, UnderDot }
}
