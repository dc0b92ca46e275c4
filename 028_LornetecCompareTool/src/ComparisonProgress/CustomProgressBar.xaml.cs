/*
 * Wraps a progress bar in a user control that exposes a bindable Progress dependency property. A
 * change callback copies each new Progress value into the inner ProgressBarControl, so setting or
 * binding Progress moves the displayed bar.
 */
#region

using System;
using System.Windows;
using System.Windows.Controls;

#endregion

namespace Lornetec.CompareTool.ComparisonProgress
{
  /// <summary>
  /// Interaction logic for CustomProgressBar.xaml
  /// </summary>
  public partial class CustomProgressBar : UserControl
  {
    #region Constructor

    public CustomProgressBar()
    {
      InitializeComponent();
      
    }

    #endregion

    #region Methods

    private static void OnProgressPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
    {
      CustomProgressBar progressBar = sender as CustomProgressBar;
      // The unboxing cast relies on Progress being registered with type double.
      double value = (double)args.NewValue;
      if (progressBar != null)
      {
        progressBar.ProgressBarControl.Value = value;
      }
    }

    #endregion

    #region Properties

    public double Progress
    {
      get
      {
        return (double)GetValue(ProgressProperty);
      }
      set
      {
        SetValue(ProgressProperty, value);
      }
    }

    /// <summary>
    /// The metadata gives no default value, so Progress starts at 0.0 and the callback runs only
    /// once the value first changes.
    /// </summary>
    public static readonly DependencyProperty ProgressProperty
      = DependencyProperty.Register("Progress", typeof(double), typeof(CustomProgressBar),
                                    new UIPropertyMetadata(OnProgressPropertyChanged));

    #endregion

  }

}
