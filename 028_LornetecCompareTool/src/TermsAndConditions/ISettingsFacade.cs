/*
 * Exposes the WasTcAccepted flag for the terms-and-conditions code.
 */
namespace Lornetec.CompareTool.TermsAndConditions;

public interface ISettingsFacade
{
	bool WasTcAccepted { get; }
}
