/*
 * For each document management target, exposes a support flag and a method that returns the
 * selected files as FileDataDto arrays.
 */
namespace Lornetec.Sweeper.Types
{
    public interface IDmsFileSelector
    {
        bool SupportsImanage { get; }
        bool SupportsNetDocuments { get; }
        bool SupportsSharePoint { get; }
        bool SupportsQuaritra { get; }

        Transport.FileDataDto[] SelectImanageFiles();
        Transport.FileDataDto[] SelectNetDocsFiles();
        Transport.FileDataDto[] SelectSharePointFiles();
        Transport.FileDataDto[] SelectQuaritraFiles();
    }
}
