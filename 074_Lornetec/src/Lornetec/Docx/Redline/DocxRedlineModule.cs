/*
 * Registers the redline generator, the redline PDF generator and the revision line drawer as
 * transient services in the container.
 */
using System.Collections.Generic;
using Lornetec.Docx.Redline.Pdf;
using Lornetec.Docx.Redline.RevisionLines;
using Lornetec.Ioc;

namespace Lornetec.Docx.Redline
{
	public class DocxRedlineModule : BaseIocModule
	{
		/// <summary>
		/// The document model module is declared as this module's only dependency.
		/// </summary>
		private readonly IReadOnlyCollection<BaseIocModule> deps = new[] { new DocxModelModule() };
		public override IReadOnlyCollection<BaseIocModule> Dependencies => deps;

		public override void Register(IocContainer container)
		{
			container.RegisterTransient<RedlineGenerator>();
			container.RegisterTransient<DocxRedlinePdfGenerator>();
			container.RegisterTransient<RevisionLineDrawer>();
		}
	}
}
