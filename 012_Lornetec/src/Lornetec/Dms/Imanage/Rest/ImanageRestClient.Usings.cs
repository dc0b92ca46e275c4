using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Lornetec.Dms.Imanage.Config;
using Lornetec.Dms.Imanage.Models;
using Lornetec.Json;
using Lornetec.Utilities;

namespace Lornetec.Dms.Imanage.Rest;

public sealed partial class ImanageRestClient
{
}
