/*
 * Lists the calendar systems a date can use, plus a None option.
 */
namespace Lornetec.Docx.Model;

public enum CalendarType
{
    Gregorian,
    GregorianUs,
    GregorianMeFrench,
    GregorianArabic,
    Hijri,
    Hebrew,
    Taiwan,
    Japan,
    Thai,
    Korea,
    Saka,
    GregorianXlitEnglish,
    GregorianXlitFrench,
    None,
}
