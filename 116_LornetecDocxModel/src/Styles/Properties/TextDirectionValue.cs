/*
 * Twelve text flow codes, kept as short names such as TbRlV.
 */
namespace Lornetec.Docx.Model.Styles.Properties
{
    public enum TextDirectionValue
    {
        Tb, Rl, Lr, TbV, RlV, LrV, BtLr, LrTb, LrTbV, TbLrV, TbRl,
        TbRlV,
    }
}
