/*
 * Defines two update strategies, with Standard as the enum's default zero value.
 */
namespace Lornetec.Sweeper.UI.Shell.Updater
{
    public enum UpdateStrategy
    {
        Standard,
        AutoUpdate
    }
}
