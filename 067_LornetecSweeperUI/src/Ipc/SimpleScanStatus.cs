/*
 * Lists the status values a scan can report, with JSON handled by the attached converter.
 */
using Newtonsoft.Json;
using Lornetec.Json;

namespace Lornetec.Sweeper.UI.Ipc;

[JsonConverter(typeof(CamelCaseStringEnumConverter))]
internal enum SimpleScanStatus
{
    Clean,
    ContainsMetadata,
    PasswordRequired,
    PasswordInvalid,
    UnsupportedFile,
    Error,
    MipProtected,
}
