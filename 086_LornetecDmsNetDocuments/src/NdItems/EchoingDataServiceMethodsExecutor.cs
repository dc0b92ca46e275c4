/*
 * Casts a COM object to IEchoingDataService and passes a file path straight through to fetch its
 * document info.
 */
using NetDocuments.Client.COM.Interfaces;
using NetDocuments.Client.COM.Models;

namespace Lornetec.Dms.NetDocuments.NdItems;

public class EchoingDataServiceMethodsExecutor : ExtensibilityExecutorBase
{
    private readonly IEchoingDataService _comObject;
    public EchoingDataServiceMethodsExecutor(object comObject)
    {
        // The dynamic cast binds the interface at run time.
        _comObject = (IEchoingDataService)(dynamic)comObject;
    }

    public NdDocumentInfo GetDocumentInfo(string fullFileNamePath)
    {
        return _comObject.GetDocumentInfo(fullFileNamePath);
    }
}
