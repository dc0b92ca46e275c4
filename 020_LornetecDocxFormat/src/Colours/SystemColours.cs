using System.Drawing;
using Lornetec.Utilities.NetStandard;

namespace Lornetec.Docx.Format.Colours;

/// <summary>
/// Class containing system colours.
/// </summary>
internal static class SystemColours
{
    /// <summary>
    /// Gets the WPF default background colour.
    /// </summary>
    /// <value>
    /// The WPF default background colour which is white.
    /// </value>
    public static Color DefaultBackground
    {
        // Returns the named white colour each time, so callers compare against the same value the
        // resolver falls back to when no background is set.
        get { return Color.White; }
    }

    /// <summary>
    /// Gets the WPF default text colour.
    /// </summary>
    /// <value>
    /// The WPF default text colour which is black.
    /// </value>
    public static Color DefaultText
    {
        // Named black is kept apart from WindowText, which is built from RGB values; Color
        // equality also compares names, so the two are not equal even though both are black.
        get { return Color.Black; }
    }

    /// <summary>
    /// The Color for the System's Scroll Bar color.
    /// </summary>
    public static readonly Color ScrollBar = Color.FromArgb(200, 200, 200);

    /// <summary>
    /// The Color for the System's Background color.
    /// </summary>
    public static readonly Color Background = Color.FromArgb(0, 0, 0);

    /// <summary>
    /// The Color for the System's Active Caption color.
    /// </summary>
    public static readonly Color ActiveCaption = Color.FromArgb(153, 180, 209);

    /// <summary>
    /// The Color for the System's Inactive Caption color.
    /// </summary>
    public static readonly Color InactiveCaption = Color.FromArgb(191, 205, 219);

    /// <summary>
    /// The Color for the System's Menu color.
    /// </summary>
    public static readonly Color Menu = Color.FromArgb(240, 240, 240);

    /// <summary>
    /// The Color for the System's Window color.
    /// </summary>
    public static readonly Color Window = Color.FromArgb(255, 255, 255);

    /// <summary>
    /// The Color for the System's Window Frame color.
    /// </summary>
    public static readonly Color WindowFrame = Color.FromArgb(100, 100, 100);
    
    /// <summary>
    /// The Color for the System's Menu Text color.
    /// </summary>
    public static readonly Color MenuText = Color.FromArgb(0, 0, 0);
    
    /// <summary>
    /// The Color for the System's Window Text color.
    /// </summary>
    public static readonly Color WindowText = Color.FromArgb(0, 0, 0);
    
    /// <summary>
    /// The Color for the System's Caption Text color.
    /// </summary>
    public static readonly Color CaptionText = Color.FromArgb(0, 0, 0);
    
    /// <summary>
    /// The Color for the System's Active Border color.
    /// </summary>
    public static readonly Color ActiveBorder = Color.FromArgb(180, 180, 180);

    /// <summary>
    /// The Color for the System's Inactive Border color.
    /// </summary>
    public static readonly Color InactiveBorder = Color.FromArgb(244, 247, 252);

    /// <summary>
    /// The Color for the System's App Workspace color.
    /// </summary>
    public static readonly Color AppWorkspace = Color.FromArgb(171, 171, 171);

    /// <summary>
    /// The Color for the System's Highlight color.
    /// </summary>
    public static readonly Color Highlight = Color.FromArgb(0, 120, 212);

    /// <summary>
    /// The Color for the System's Highlight Text color.
    /// </summary>
    public static readonly Color HighlightText = Color.FromArgb(255, 255, 255);

    /// <summary>
    /// The Color for the System's Button Face color.
    /// </summary>
    public static readonly Color BtnFace = Color.FromArgb(240, 240, 240);

    /// <summary>
    /// The Color for the System's Button Shadow color.
    /// </summary>
    public static readonly Color BtnShadow = Color.FromArgb(160, 160, 160);

    /// <summary>
    /// The Color for the System's GrayText color.
    /// </summary>
    public static readonly Color GrayText = Color.FromArgb(109, 109, 109);

    /// <summary>
    /// The Color for the System's Button Text color.
    /// </summary>
    public static readonly Color BtnText = Color.FromArgb(0, 0, 0);

    /// <summary>
    /// The Color for the System's Inactive Caption Text color.
    /// </summary>
    public static readonly Color InactiveCaptionText = Color.FromArgb(0, 0, 0);

    /// <summary>
    /// The Color for the System's Button Highlight color.
    /// </summary>
    public static readonly Color BtnHighlight = Color.FromArgb(255, 255, 255);

    /// <summary>
    /// The Color for the System's 3D Dark Shadow color.
    /// </summary>
    public static readonly Color ThreeDDkShadow = Color.FromArgb(105, 105, 105);

    /// <summary>
    /// The Color for the System's 3D Light color.
    /// </summary>
    public static readonly Color ThreeDLight = Color.FromArgb(227, 227, 227);

    /// <summary>
    /// The Color for the System's Info Text color.
    /// </summary>
    public static readonly Color InfoText = Color.FromArgb(0, 0, 0);

    /// <summary>
    /// The Color for the System's Info Background color.
    /// </summary>
    public static readonly Color InfoBk = Color.FromArgb(255, 255, 225);

    /// <summary>
    /// The Color for the System's Hot Light color.
    /// </summary>
    public static readonly Color HotLight = Color.FromArgb(0, 102, 204);

    /// <summary>
    /// The Color for the System's Gradient Active Caption color.
    /// </summary>
    public static readonly Color GradientActiveCaption = Color.FromArgb(185, 209, 234);

    /// <summary>
    /// The Color for the System's Gradient Inactive Caption color.
    /// </summary>
    public static readonly Color GradientInactiveCaption = Color.FromArgb(215, 228, 242);

    /// <summary>
    /// The Color for the System's Menu Highlight color.
    /// </summary>
    public static readonly Color MenuHighlight = Color.FromArgb(0, 120, 212);

    /// <summary>
    /// The Color for the System's Menu Bar color.
    /// </summary>
    public static readonly Color MenuBar = Color.FromArgb(240, 240, 240);

    /// <summary>
    /// The mapping between the colour names (from oleacc.h syscolor list),
    /// and the the System.Colours via explicit values.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, Color> DefaultColours = 
        new Dictionary<string, Color>(StringComparer.OrdinalIgnoreCase)
        {
            { "scrollBar", ScrollBar },
            { "background", Background },
            { "activeCaption", ActiveCaption },
            { "inactiveCaption", InactiveCaption },
            { "menu", Menu },
            { "window", Window },
            { "windowFrame", WindowFrame },
            { "menuText", MenuText },
            { "windowText", WindowText },
            { "captionText", CaptionText },
            { "activeBorder", ActiveBorder },
            { "inactiveBorder", InactiveBorder },
            { "appWorkspace", AppWorkspace },
            { "highlight", Highlight },
            { "highlightText", HighlightText },
            { "btnFace", BtnFace },
            { "buttonFace", BtnFace },
            { "btnShadow", BtnShadow },
            { "buttonShadow", BtnShadow },
            { "grayText", GrayText },
            { "btnText", BtnText },
            { "buttonText", BtnText },
            { "inactiveCaptionText", InactiveCaptionText },
            { "btnHighlight", BtnHighlight },
            { "buttonHighlight", BtnHighlight },
            { "3dDkShadow", ThreeDDkShadow },
            { "3dDarkShadow", ThreeDDkShadow },
            { "3dLight", ThreeDLight },
            { "infoText", InfoText },
            { "infoBk", InfoBk },
            { "hotLight", HotLight },
            { "gradientActiveCaption", GradientActiveCaption },
            { "gradientInactiveCaption", GradientInactiveCaption },
            { "menuHighlight", MenuHighlight },
            { "menuBar", MenuBar }
        };
}
