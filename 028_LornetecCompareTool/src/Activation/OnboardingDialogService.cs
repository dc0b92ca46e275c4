/*
 * Keeps at most one onboarding wizard window open, building it and its view model from the factory
 * inside dispatcher calls. If a window is already open, it is brought into view rather than opened
 * a second time. The window and view-model fields are set together by ShowActivateForm and cleared
 * together by CloseActivateForm. Both the view model's close event and the window's Closed event
 * lead to CloseActivateForm. Only the modal path can return a dialog result; the other paths
 * return null or nothing.
 */
extern alias activation;
using System.Windows;
using activation::Lornetec.Licensing.Activation;
using Lornetec.Utilities.NetFramework.Windows;

namespace Lornetec.CompareTool.Activation;

public class OnboardingDialogService : IOnboardingDialogService
{
    private readonly IDispatcherWrapper _dispatcherWrapper;
    private readonly OnboardingWizardWindowViewModel.Factory _viewModelFactory;
    /// <summary>
    /// Non-null only while a wizard is open. The view-model field below is set and cleared together
    /// with it, which the null-forgiving uses depend on.
    /// </summary>
    private OnboardingWizardWindow? _onboardingWizardWindow;
    private OnboardingWizardWindowViewModel? _onboardingWizardWindowViewModel;
    
    public OnboardingDialogService(
        IDispatcherWrapper dispatcherWrapper,
        OnboardingWizardWindowViewModel.Factory vmFactory)
    {
        _dispatcherWrapper = dispatcherWrapper;
        _viewModelFactory = vmFactory;
    }
    
    public void ShowActivationForm()
    {
        RunShowActivationDialog();
    }

    public bool? ShowActivationDialogForm()
    {
        return RunShowActivationDialog(true);
    }

    public void ShowChecking(Task<activation::Lornetec.Licensing.Activation.Activator.LicenseRenewalResult> renewal)
    {
        if (_onboardingWizardWindow != null)
        {
            _dispatcherWrapper.Run(() =>
            {
                _onboardingWizardWindow.BringIntoView();
            });
        }
        else
        {
            _dispatcherWrapper.Run(() =>
            {
                ShowActivateForm(false, _viewModelFactory);
                // The view model was just assigned by ShowActivateForm in this same dispatcher
                // call.
                _onboardingWizardWindowViewModel!.CheckLicense(renewal);
            });
        }
    }

    public void ShowServerUnreachable(System.Action onLicensed, bool quitOnClose)
    {
        _dispatcherWrapper.Run(() =>
        {
            if (_onboardingWizardWindow == null)
            {
                ShowActivateForm(false, _viewModelFactory);
            }
            else
            {
                _onboardingWizardWindow.BringIntoView();
            }
            _onboardingWizardWindowViewModel!.ShowServerUnreachable(onLicensed, quitOnClose);
        });
    }

    private bool? RunShowActivationDialog(bool isModal = false)
    {
        if (_onboardingWizardWindow != null)
        {
            _dispatcherWrapper.Run(() =>
            {
                _onboardingWizardWindow.BringIntoView();
            });
        }
        else
        {
            // Set inside the dispatcher call. For a modal window it holds ShowDialog's result; the
            // non-modal path leaves it null.
            bool? result = null;
            _dispatcherWrapper.Run(() =>
            {
                result = ShowActivateForm(isModal, _viewModelFactory);
            });
            return result;
        }
        return null;
    }

    private bool? ShowActivateForm(bool isModal, OnboardingWizardWindowViewModel.Factory viewModelFactory)
    {
        _onboardingWizardWindow = new OnboardingWizardWindow
        {
            WindowStartupLocation = WindowStartupLocation.CenterScreen
        };
        _onboardingWizardWindowViewModel = viewModelFactory.Invoke();

        _onboardingWizardWindow.DataContext = _onboardingWizardWindowViewModel;

        _onboardingWizardWindow.Closed += ActivateWindowOnClosed;
        _onboardingWizardWindowViewModel.CloseWindowEventHandler += Instance_CloseWindowEventHandler;

        if (isModal)
        {
            return _onboardingWizardWindow.ShowDialog();
        }
        _onboardingWizardWindow.Show();

        return null;
    }

    private void Instance_CloseWindowEventHandler(object? sender, EventArgs e)
    {
        CloseActivateForm();
    }

    private void ActivateWindowOnClosed(object? sender, EventArgs e)
    {
        var viewModel = _onboardingWizardWindowViewModel;
        // Both values are read before CloseActivateForm clears the fields, so the user-close
        // notice still reaches the view model that was showing.
        bool closedByUser = _onboardingWizardWindow?.ClosedByUser ?? false;

        CloseActivateForm();

        if (closedByUser)
        {
            viewModel?.OnClosedByUser();
        }
    }

    public void CloseActivateForm()
    {
        if (_onboardingWizardWindow == null)
        {
            return;
        }

        // Unhooking first stops the Close call below from coming back into this method through the
        // Closed handler.
        _onboardingWizardWindow.Closed -= ActivateWindowOnClosed;
        _onboardingWizardWindowViewModel!.CloseWindowEventHandler -= Instance_CloseWindowEventHandler;

        _dispatcherWrapper.Run(() =>
        {
            _onboardingWizardWindow.Close();
        });

        _onboardingWizardWindow = null;
        _onboardingWizardWindowViewModel = null;
    }
}
