/*
 * Holds the user's choice of whether exporters open documents after uploading them.
 */
namespace Lornetec.Dms.Imanage {
	public interface IImanageUserSettings {
		bool OpenDocumentAfterExport { get; }
	}
}
