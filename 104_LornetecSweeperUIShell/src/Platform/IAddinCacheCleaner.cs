/*
 * Declares a public contract with one parameterless Clear method that returns nothing.
 */
namespace Lornetec.Sweeper.UI.Shell.Platform
{
    public interface IAddinCacheCleaner
    { 
        void Clear();
    }
}
