namespace Lornetec.Dms;

/// <summary>
/// The outcome of an export: true when saved, false when it failed, null when the user cancelled.
/// </summary>
/// <param name="Success">True, false, or null for cancelled.</param>
/// <param name="ResultMsg">The message shown to the user.</param>
public record ExporterResult(bool? Success, string ResultMsg);
