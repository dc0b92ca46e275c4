/*
 * Chooses between a standard and a hexadecimal string form, with Standard as 0.
 */
namespace Lornetec.Docx.Common.Utilities;

public enum StringIdFormat
{
   Standard,
   Hexadecimal
}
