using Lornetec.Ioc;

namespace Lornetec.Docx.Common
{
    /// <summary>
    /// Lornetec.Docx.Common holds only interfaces, settings and static helpers, so there is nothing
    /// to register; the module exists so dependants can list it.
    /// </summary>
    public class DocxCommonModule : BaseIocModule
    {
        public override void Register(IocContainer container)
        {
        }
    }
}
