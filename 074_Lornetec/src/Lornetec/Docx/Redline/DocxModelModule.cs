using Lornetec.Ioc;

namespace Lornetec.Docx.Redline
{
	/// <summary>
	/// The document model is opened through the static DocxModel.Open and holds no services, so
	/// there is nothing to register; the module exists so dependants such as
	/// <see cref="DocxRedlineModule"/> can list it.
	/// </summary>
	public class DocxModelModule : BaseIocModule
	{
		public override void Register(IocContainer container)
		{
		}
	}
}
