/*
 * Stand-in for the native msoc library (msoffice-crypt), which 066_Lornetec (Lornetec.Office.Crypt)
 * calls through P/Invoke and which is not served here. It exports only the entry points 066 binds
 * (MSOC_encrypt, MSOC_decrypt, MSOC_encryptA, MSOC_decryptA, MSOC_getErrMessage) and performs no
 * cryptography: an input that already is a plain OOXML package (zip signature PK\3\4) is reported
 * as MSOC_ERR_ALREADY_DECRYPTED, so 066 hands back an unchanged copy; every encrypted input and
 * every encryption request is MSOC_ERR_NOT_SUPPORT, which the Sweeper engine answers with its
 * Aspose-based fallback or a load-failure issue.
 */
#include <stdint.h>
#include <stdio.h>

#define MSOC_NOERR 0
#define MSOC_ERR_NOT_SUPPORT (-1)
#define MSOC_ERR_ALREADY_DECRYPTED (-3)
#define MSOC_ERR_BAD_PARAMETER (-5)
#define MSOC_ERR_INFILE_IS_EMPTY (-10)
#define MSOC_ERR_OUTFILE_IS_EMPTY (-11)

#if defined(_WIN32)
#define MSOC_API __declspec(dllexport)
#else
#define MSOC_API __attribute__((visibility("default")))
#endif

static int classify(FILE *in)
{
    unsigned char header[4];
    size_t read;
    if (in == NULL)
        return MSOC_ERR_BAD_PARAMETER;
    read = fread(header, 1, sizeof header, in);
    fclose(in);
    if (read == 0)
        return MSOC_ERR_INFILE_IS_EMPTY;
    if (read == 4 && header[0] == 'P' && header[1] == 'K' && header[2] == 3 && header[3] == 4)
        return MSOC_ERR_ALREADY_DECRYPTED;
    return MSOC_ERR_NOT_SUPPORT;
}

MSOC_API int MSOC_decryptA(const char *outFile, const char *inFile, const char *pass, const void *opt)
{
    (void)pass; (void)opt;
    if (outFile == NULL || outFile[0] == '\0')
        return MSOC_ERR_OUTFILE_IS_EMPTY;
    if (inFile == NULL || inFile[0] == '\0')
        return MSOC_ERR_BAD_PARAMETER;
    return classify(fopen(inFile, "rb"));
}

MSOC_API int MSOC_encryptA(const char *outFile, const char *inFile, const char *pass, const void *opt)
{
    (void)outFile; (void)inFile; (void)pass; (void)opt;
    return MSOC_ERR_NOT_SUPPORT;
}

/* UTF-16 entry points (used by 066 on Windows only): the path is not converted here, so only the
   parameter checks and the answer for encryption are given. */
MSOC_API int MSOC_decrypt(const uint16_t *outFile, const uint16_t *inFile, const uint16_t *pass, const void *opt)
{
    (void)pass; (void)opt;
    if (outFile == NULL || outFile[0] == 0)
        return MSOC_ERR_OUTFILE_IS_EMPTY;
    if (inFile == NULL || inFile[0] == 0)
        return MSOC_ERR_BAD_PARAMETER;
    return MSOC_ERR_NOT_SUPPORT;
}

MSOC_API int MSOC_encrypt(const uint16_t *outFile, const uint16_t *inFile, const uint16_t *pass, const void *opt)
{
    (void)outFile; (void)inFile; (void)pass; (void)opt;
    return MSOC_ERR_NOT_SUPPORT;
}

MSOC_API const char *MSOC_getErrMessage(int err)
{
    switch (err) {
    case MSOC_NOERR: return "no error";
    case MSOC_ERR_NOT_SUPPORT: return "not supported (msoc stand-in: no Office encryption or decryption)";
    case MSOC_ERR_ALREADY_DECRYPTED: return "already decrypted";
    case MSOC_ERR_BAD_PARAMETER: return "bad parameter";
    case MSOC_ERR_INFILE_IS_EMPTY: return "input file is empty";
    case MSOC_ERR_OUTFILE_IS_EMPTY: return "output file name is empty";
    default: return NULL;
    }
}
