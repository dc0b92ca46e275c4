/*
 * Encrypts or decrypts an Office package held in a stream. It writes the stream to a temporary
 * input file, calls the native msoc routine with the input and output paths, and reads the output
 * file back into memory. The native integer result is cast to MsocErrorCode. Any code other than
 * success is logged and thrown as MsocException. The one exception is a decrypt of a file that is
 * already decrypted, which returns a copy of the source.
 */
using System;
using System.IO;
using Lornetec.Utilities.NetStandard.Files;
using log4net;

namespace Lornetec.Office.Crypt;

public class OfficeCrypt
{
	private static readonly ILog Log;

	private readonly ITempFileFactory tempFiles;

	public OfficeCrypt(ITempFileFactory tempFiles)
	{
		this.tempFiles = tempFiles;
	}

	/// <summary>
	/// The source must be seekable, because its position is reset both in CreateTempFile and in the
	/// already-decrypted branch.
	/// </summary>
	public MemoryStream Decrypt(Stream source, string password)
	{
		using DisposableTempFile tempIn = CreateTempFile(source, "encrypted.docx");
		using DisposableTempFile tempOut = tempFiles.FromFileName("decrypted.docx").AsDisposable();
		int result = NativeMsoc.MsocNative.Decrypt((string)tempOut.FilePath, (string)tempIn.FilePath, password);
		MsocErrorCode msocErrorCode = (MsocErrorCode)result;
		if (msocErrorCode == MsocErrorCode.MSOC_NOERR) {
			return ReadFileToStream(tempOut.FilePath);
		}
		// Unencrypted input is not treated as an error. The caller gets an independent copy of the
		// original bytes, rewound to the start.
		if (msocErrorCode == MsocErrorCode.MSOC_ERR_ALREADY_DECRYPTED) {
			source.Position = 0L;
			MemoryStream memoryStream = new MemoryStream();
			source.CopyTo(memoryStream);
			memoryStream.Position = 0L;
			return memoryStream;
		}
		string errorMessage = NativeMsoc.MsocNative.GetErrorMessage(result);
		if (msocErrorCode == MsocErrorCode.MSOC_ERR_BAD_PASSWORD) {
			Log.Info($"msoffice-crypt: file is password-protected ({msocErrorCode}) — surfacing password prompt");
		} else {
			Log.Warn($"msoffice-crypt decrypt failed: {msocErrorCode} — {errorMessage}");
		}
		throw new MsocException(msocErrorCode, errorMessage);
	}

	public MemoryStream Encrypt(Stream source, string password)
	{
		using DisposableTempFile tempIn = CreateTempFile(source, "decrypted.docx");
		using DisposableTempFile tempOut = tempFiles.FromFileName("encrypted.docx").AsDisposable();
		int result = NativeMsoc.MsocNative.Encrypt((string)tempOut.FilePath, (string)tempIn.FilePath, password);
		MsocErrorCode msocErrorCode = (MsocErrorCode)result;
		if (msocErrorCode == MsocErrorCode.MSOC_NOERR) {
			return ReadFileToStream(tempOut.FilePath);
		}
		string errorMessage = NativeMsoc.MsocNative.GetErrorMessage(result);
		Log.Error($"msoffice-crypt encrypt failed: {msocErrorCode} — {errorMessage}");
		throw new MsocException(msocErrorCode, errorMessage);
	}

	private DisposableTempFile CreateTempFile(Stream source, string fileName)
	{
		source.Position = 0L;
		// A MemoryStream source is passed on as is, without copying. Any other stream is first
		// copied whole into memory.
		MemoryStream memoryStream = (source as MemoryStream) ?? CopyToMemoryStream(source);
		return tempFiles.FromStream(fileName, memoryStream).AsDisposable();
	}

	private static MemoryStream CopyToMemoryStream(Stream source)
	{
		MemoryStream memoryStream = new MemoryStream();
		source.CopyTo(memoryStream);
		memoryStream.Position = 0L;
		return memoryStream;
	}

	private static MemoryStream ReadFileToStream(FilePath path)
	{
		byte[] bytes = System.IO.File.ReadAllBytes((string)path);
		// The file is read completely before the using-scoped temp files are disposed, so the
		// returned read-only stream stays valid. Setting publiclyVisible lets callers use
		// GetBuffer.
		return new MemoryStream(bytes, 0, bytes.Length, writable: false, publiclyVisible: true);
	}

	static OfficeCrypt()
	{
		Log = LogManager.GetLogger(typeof(OfficeCrypt));
	}
}
