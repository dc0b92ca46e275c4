/*
 * A user control whose ViewModel property casts DataContext to DisplayStepListViewModel, so any
 * other DataContext type makes that getter throw.
 */
using System.Windows.Controls;
using log4net;


namespace Lornetec.CompareTool.CustomControls.DisplayStep;

/// <summary>
/// Interaction logic for DisplayStepListUserControl.xaml
/// </summary>
public partial class DisplayStepListUserControl : UserControl
{
    public DisplayStepListUserControl()
    {
        InitializeComponent();
    }


    public DisplayStepListViewModel ViewModel => (DisplayStepListViewModel)DataContext;

}
