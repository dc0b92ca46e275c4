/*
 * Builds one ResourceManager per resource base name. Each base name is this class's namespace plus
 * a suffix, read from this assembly, and all of them are created once by the static constructor.
 */
using System.Reflection;
using System.Resources;

namespace Lornetec.CompareTool.AdminTemplates;

public static class AdminTemplateResources
{
    private static readonly Assembly _thisAssembly;
    
    public static readonly ResourceManager Root;
    public static readonly ResourceManager Desktop;
    public static readonly ResourceManager DesktopLegal;
    public static readonly ResourceManager Installer;

    private static ResourceManager CreateResources(string postFix) =>
        new ResourceManager($"{typeof(AdminTemplateResources).Namespace}.{postFix}", _thisAssembly);

    static AdminTemplateResources()
    {
        // This must run first, because CreateResources reads this field and the managers need it
        // already set.
        _thisAssembly = typeof(AdminTemplateResources).Assembly;

        Root = CreateResources("Lornetec");
        Desktop = CreateResources("ElraVan");
        DesktopLegal = CreateResources("ElraVanLegal");
        Installer = CreateResources("LornetecInstaller");
    }
}
