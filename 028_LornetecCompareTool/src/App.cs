using System.Windows;

namespace Lornetec.CompareTool;

/// <summary>
///     Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
}
