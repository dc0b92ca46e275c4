namespace Lornetec.CompareTool.Activation;

/// <summary>
/// Interaction logic for OfficeAddInStepView.xaml
/// </summary>
public partial class OfficeAddInStepView
{
    /// <summary>
    /// The view model is supplied by the caller, so the view creates no dependencies of its own.
    /// </summary>
    public OfficeAddInStepView(OfficeAddInStepViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }
}
