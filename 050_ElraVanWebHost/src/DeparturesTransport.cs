namespace ElraVan.WebHost;

/// <summary>Stable command and event names for the multi-diff (Departures) comparison viewer web app.</summary>
public class DeparturesTransport
{
    /// <summary>Stable command names sent from the multi-diff web app to the host.</summary>
    public static class Commands
    {
        /// <summary>Notifies the host that the web app finished loading.</summary>
        public const string AppReady = "app.ready";

        /// <summary>Opens the modified file comparison for the selected manifest cell.</summary>
        public const string DeparturesOpenCell = "departures.openCell";

        /// <summary>Requests the host export the current Departures results.</summary>
        public const string DeparturesExport = "departures.export";

        /// <summary>Opens the next-steps settings window for Departures results.</summary>
        public const string DeparturesNextStepsTrigger = "departures.nextSteps.trigger";

        /// <summary>Returns to the Departures launcher.</summary>
        public const string DeparturesOpenLauncher = "departures.openLauncher";

        /// <summary>Re-runs the active Departures comparison.</summary>
        public const string DeparturesRecompare = "departures.recompare";

        /// <summary>Selects a named redline profile for the active Departures session.</summary>
        public const string DeparturesSetProfile = "departures.setProfile";
    }

    /// <summary>Stable host-to-web event names used by the multi-diff web app.</summary>
    public static class EventNames
    {
        /// <summary>Publishes the Departures session link used by settings and next-steps flows.</summary>
        public const string DeparturesSetDataLink = "departures.setDataLink";

        /// <summary>Publishes whether next-steps settings should be displayed for Departures results.</summary>
        public const string DeparturesSetNextSteps = "departures.setNextSteps";

        /// <summary>Publishes available redline profiles for the profile chooser.</summary>
        public const string DeparturesSetProfiles = "departures.setProfiles";

        /// <summary>Publishes the configured status tags used by Departures results.</summary>
        public const string DeparturesSetStatusTags = "departures.setStatusTags";

        /// <summary>Reruns failed comparisons.</summary>
        public const string DeparturesRerunFailed = "departures.rerunFailed";
    }
}
