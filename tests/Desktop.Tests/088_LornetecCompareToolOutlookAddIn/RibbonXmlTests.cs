/*
 * For each ribbon id Outlook may request, the XML from RibbonAddin.GetCustomUI is parsed and its
 * root is checked to be customUI in the 2009/07 namespace. The single tab, its visibility callback
 * and its three button actions are checked. Every callback attribute of a known kind is then
 * looked up on RibbonAddin by reflection and its signature compared. A second fact checks that the
 * add-in's resource manager base name matches an embedded resource.
 */
using System.Reflection;
using System.Resources;
using System.Xml.Linq;
using Lornetec.CompareTool.OutlookAddIn;
using Microsoft.Office.Core;
using Xunit;

namespace Lornetec.Desktop.Tests;

/// <summary>
/// The ribbon XML Outlook asks the add-in for, and the callbacks Office binds by name from it.
/// </summary>
public class RibbonXmlTests
{
    /// <summary>
    /// Elements in the ribbon XML carry this namespace, so a lookup by bare local name would find
    /// nothing.
    /// </summary>
    private static readonly XNamespace CustomUi = "http://schemas.microsoft.com/office/2009/07/customui";

    [Theory]
    [InlineData("Microsoft.Outlook.Explorer", "LornetecTab_GetVisible")]
    [InlineData("Microsoft.Outlook.Mail.Read", "LornetecTab_GetVisible")]
    [InlineData("Microsoft.Outlook.Mail.Compose", "LornetecTabInspector_GetVisible")]
    public void Each_window_gets_a_Lornetec_tab_whose_callbacks_RibbonAddin_has(string ribbonId, string tabVisibility)
    {
        XElement customUi = XDocument.Parse(new RibbonAddin().GetCustomUI(ribbonId)).Root!;
        Assert.Equal(CustomUi + "customUI", customUi.Name);

        // Assert.Single fails if the window's XML has no tab or more than one.
        XElement tab = Assert.Single(customUi.Descendants(CustomUi + "tab"));
        Assert.Equal(tabVisibility, (string?)tab.Attribute("getVisible"));
        // Order() sorts the action names, so the check does not depend on the buttons' order in
        // the XML.
        Assert.Equal(
            ["OnLornetec1ClickCompareAttachmentButtonClick", "OnLornetecCompareAttachmentButtonClick", "OnLornetecCompareTextButtonClick"],
            tab.Descendants(CustomUi + "button").Select(b => (string)b.Attribute("onAction")!).Order());

        // Office finds each callback by name and calls it with these arguments.
        foreach (XAttribute callback in customUi.DescendantsAndSelf().Attributes())
        {
            (Type ret, Type arg)? expected = callback.Name.LocalName switch
            {
                "onLoad" => (typeof(void), typeof(IRibbonUI)),
                "getVisible" => (typeof(bool), typeof(IRibbonControl)),
                "onAction" => (typeof(void), typeof(IRibbonControl)),
                "getImage" => (typeof(System.Drawing.Bitmap), typeof(IRibbonControl)),
                _ => null,
            };
            // Attributes of any other kind, such as ids or labels, name no callback and are
            // skipped.
            if (expected == null)
                continue;

            // Only public instance methods are searched, so a private or static callback fails
            // here. An overloaded name would make GetMethod throw AmbiguousMatchException.
            MethodInfo? method = typeof(RibbonAddin).GetMethod(callback.Value, BindingFlags.Public | BindingFlags.Instance);
            Assert.True(method != null, $"{ribbonId}: {callback.Name.LocalName}=\"{callback.Value}\" is not on RibbonAddin");
            Assert.Equal(expected.Value.ret, method.ReturnType);
            // The method must take exactly one parameter, of the type Office passes for that
            // attribute kind.
            Assert.Equal([expected.Value.arg], method.GetParameters().Select(p => p.ParameterType));
        }
    }

    [Fact]
    public void Ribbon_icon_resources_are_embedded_under_the_ResourceManager_base_name()
    {
        Assembly addIn = typeof(RibbonAddin).Assembly;
        // ResourceManager is a non-public static property on the Resources type, hence the
        // NonPublic | Static flags and the null instance.
        var manager = (ResourceManager)addIn.GetType("Lornetec.CompareTool.OutlookAddIn.Properties.Resources")!
            .GetProperty("ResourceManager", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!;

        // ResourceManager looks for "<BaseName>.resources" among the manifest resources, so a
        // mismatched embedded name would leave the ribbon icons unloadable at runtime.
        Assert.Contains(manager.BaseName + ".resources", addIn.GetManifestResourceNames());
    }
}
