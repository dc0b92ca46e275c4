using ElraVan.WebHost;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Lornetec.CompareTool.Configuration;

/// <summary>
/// DTO (Data Transfer Object) class that holds the official distributed values for the Compare Web Viewer.
/// This interface only describes what viewer information has been chosen as appropriate to share with the viewer.
/// Props must not leak back thing such as amount of panels said values.
/// To be clear internal naming of variables might not match that of the values sent to the viewer.
/// </summary>
public class PersistedViewerValues : IPersistedViewerValues
{
    /// <summary>
    /// On this section we have the default values that coordinate the interaction ( front-end - it) based on the contract that was created.
    /// This settings are for all the functionalities of the render.
    /// Hand is located in the left or right of the panel.
    /// </summary>
    public EHand? SidePanelPosition { get; set; }

    /// <summary>
    /// Size of the panel.
    /// </summary>
    public double? SidePanelWidth { get; set; }

    /// <summary>
    /// Selected extensions selected by the user in the option Show next step
    /// </summary>
    public List<List<string>>? NextStepOptionFileExtensions { get; set; }

    /// <summary>
    /// Selected Option by the user in the option Show next step
    /// </summary>
    public List<List<string>>? NextStepOptionSelections { get; set; }

    /// <summary>
    /// Selected Config values by the user in the option Show next step
    /// </summary>
    public List<List<string>>? NextStepConfigValues { get; set; }

    /// <summary>
    /// This value indicates the settings on the filter current page.
    /// </summary>
    public bool? FilterOperationsToCurrentSheetOrPage { get; set; }

    /// <summary>
    /// This indicates if any panel from the side menu is opened initially, and which one.
    /// </summary>
    public ESidePanel? OpenedSidePanel { get; set; }

    /// <summary>
    /// This indicates the comparison summary top panel's expansion state.
    /// True is expanded, False is collapsed, Null is to use the will use the panel's default state.
    /// </summary>
    public bool? ComparisonSummaryTopPanelExpanded { get; set; }

    /// <summary>
    /// Used for the new feature badges shown on the toolbox sidebar.
    /// </summary>
    public List<List<string>>? NewFeatureBadges { get; set; }

    /// <summary>
    /// The tag filter selections (hidden and required tags) chosen by the user.
    /// </summary>
    [JsonConverter(typeof(InterfaceToConcreteConverter<IPersistedViewerValuesTagSelections, TagSelections>))]
    public IPersistedViewerValuesTagSelections? TagSelections
    {
        // Reads return the stored concrete instance, so a value set through the interface comes
        // back as TagSelections, not as the object that was passed in.
        get => _tagSelections;
        // The converter may hand over a raw JObject, so every setter path is normalised to the
        // concrete TagSelections type; any other implementation is copied field by field into a
        // new instance.
        set => _tagSelections = value switch
        {
            TagSelections concrete => concrete,
            JObject serialization => serialization.ToObject<TagSelections>(),
            not null => new TagSelections
            {
                HiddenTagIds = value.HiddenTagIds,
                RequiredTagIds = value.RequiredTagIds,
            },
            null => null,
        };
    }
    /// <summary>
    /// Holds only the concrete type, which lets GetTagSelections return TagSelections without a
    /// cast.
    /// </summary>
    private TagSelections? _tagSelections;

    /// <summary>
    /// Typed access to the same backing field as the TagSelections property; returns null when
    /// nothing was stored.
    /// </summary>
    public TagSelections? GetTagSelections()
    {
        return _tagSelections;
    }
}
