using Lornetec.Dms.Imanage.Auth;
using Lornetec.Dms.Windows.Imanage;
using Lornetec.Dms.Windows.SharePoint;
using Lornetec.Ioc;

namespace Lornetec.Dms.Windows
{
    /// <summary>
    /// Registers local iManage token storage as a single shared instance and installs the WPF
    /// owner-window resolver for sign-in dialogs.
    /// </summary>
    public sealed class DmsWindowsModule : BaseIocModule
    {
        public override void Register(IocContainer container)
        {
            container.RegisterSingleton<IImanageTokenStore, Imanage.DpapiImanageTokenStore>();
#if WINDOWS
            // the WPF owner-window resolver is built for net10.0-windows only (WPF)
            WpfSharePointParentWindow.Install();
#endif
        }
    }
}
