/*
 * Positional record carrying one IInputFile, with value-based equality as records have.
 */
using Lornetec.Dms.InputFile;

namespace Lornetec.CompareTool.CompareSelector {
    record NewPasswordProvidedMessage(IInputFile InputFile);
}
