/*
 * Reports a preparation failure from MIP handling as an exception that keeps the input file and
 * the MIP error, using the error's message and cause. It also defines preparation notices, such as
 * one that records a MIP-protected file's source path.
 */
using Lornetec.Dms.InputFile;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.DocumentPreparation;

public class PreparationMipException : PreparationException
{
    private readonly IInputFile _inputFile;
    private readonly MipPreparationError _mipError;

    public PreparationMipException(IInputFile inputFile, MipPreparationError mipError)
        : base(mipError.Message, mipError.Cause)
    {
        _inputFile = inputFile;
        _mipError = mipError;
    }

    public IInputFile InputFile => _inputFile;

    public MipPreparationError MipError => _mipError;
}

public abstract record PreparationNotice();

public sealed record MipProtectedFileDetected(FilePath SourcePath) : PreparationNotice;
