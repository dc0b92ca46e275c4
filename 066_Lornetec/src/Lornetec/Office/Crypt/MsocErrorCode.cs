/*
 * Result codes returned by the native msoc encrypt and decrypt calls: zero means success and every
 * failure code is negative.
 */
namespace Lornetec.Office.Crypt;

public enum MsocErrorCode
{
	MSOC_NOERR = 0,
	MSOC_ERR_NOT_SUPPORT = -1,
	MSOC_ERR_ALREADY_ENCRYPTED = -2,
	MSOC_ERR_ALREADY_DECRYPTED = -3,
	MSOC_ERR_BAD_PASSWORD = -4,
	MSOC_ERR_BAD_PARAMETER = -5,
	MSOC_ERR_SMALL_MAX_SIZE = -6,
	MSOC_ERR_NO_MEMORY = -7,
	MSOC_ERR_EXCEPTION = -8,
	MSOC_ERR_TOO_LARGE_FILE = -9,
	MSOC_ERR_INFILE_IS_EMPTY = -10,
	MSOC_ERR_OUTFILE_IS_EMPTY = -11,
	MSOC_ERR_PASS_IS_EMPTY = -12
}
