/*
 * Base view model that keeps the injected window configuration provider and exposes its title,
 * which derived view models can override.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Lornetec.CompareTool.CustomControls;

public abstract class LornetecViewModelBase : ObservableRecipient
{
    protected readonly IWindowConfigurationProvider WindowConfigurationProvider;

    protected LornetecViewModelBase(IWindowConfigurationProvider windowConfigurationProvider)
    {
        WindowConfigurationProvider = windowConfigurationProvider;
    }

    /// <summary>
    /// Forwards to the provider on each read rather than caching a value.
    /// </summary>
    public virtual string WindowTitle => WindowConfigurationProvider.WindowTitle;
}
