using System.Runtime.CompilerServices;

namespace Lornetec.Utilities.NetFramework
{
    public static partial class Utils
    {
        /// <summary>
        /// Loads the WPF assemblies (WindowsBase, PresentationCore, PresentationFramework) and runs
        /// the static constructors of their core types now, so a startup failure of WPF shows at this
        /// step rather than at the first window.
        /// </summary>
        public static void ForceWPFToLoad()
        {
            RuntimeHelpers.RunClassConstructor(typeof(System.Windows.DependencyObject).TypeHandle);
            RuntimeHelpers.RunClassConstructor(typeof(System.Windows.UIElement).TypeHandle);
            RuntimeHelpers.RunClassConstructor(typeof(System.Windows.FrameworkElement).TypeHandle);
            RuntimeHelpers.RunClassConstructor(typeof(System.Windows.Application).TypeHandle);
        }
    }
}
