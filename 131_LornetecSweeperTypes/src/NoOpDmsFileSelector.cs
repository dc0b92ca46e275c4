/*
 * Implements IDmsFileSelector with no document-management backends: every Supports flag is false
 * and every Select method returns an empty array.
 */
using Lornetec.Sweeper.Types.Transport;

namespace Lornetec.Sweeper.Types
{
	public sealed class NoOpDmsFileSelector : IDmsFileSelector
	{
		public bool SupportsImanage => false;
		public bool SupportsNetDocuments => false;
		public bool SupportsSharePoint => false;
		public bool SupportsQuaritra => false;

		public FileDataDto[] SelectImanageFiles() => [];
		public FileDataDto[] SelectNetDocsFiles() => [];
		public FileDataDto[] SelectSharePointFiles() => [];
		public FileDataDto[] SelectQuaritraFiles() => [];
	}
}
