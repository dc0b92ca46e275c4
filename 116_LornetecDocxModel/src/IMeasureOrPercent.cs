namespace Lornetec.Docx.Model;

/// <summary>
/// A width value (ST_MeasurementOrPercent): one of the <see cref="MeasureOrPercent"/> cases, a
/// measure with units, a percent or a plain number of fiftieths of a percent. Its ToString is the
/// attribute text.
/// </summary>
public interface IMeasureOrPercent
{
}
