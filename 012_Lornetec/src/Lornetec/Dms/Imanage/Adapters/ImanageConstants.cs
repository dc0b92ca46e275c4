/*
 * Holds the filename length limit that exporters report as their maximum path length.
 */
namespace Lornetec.Dms.Imanage.Adapters {
	public static class ImanageConstants {
		public const int FilenameCharacterLimit = 254;
	}
}
