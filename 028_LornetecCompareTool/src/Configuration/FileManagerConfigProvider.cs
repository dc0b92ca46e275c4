/*
 * Adapts desktop settings, the extension provider and the current UI culture into the file
 * manager's configuration interface. Each property reads its source again on every access instead
 * of caching it, so a change to settings or culture shows on the next read. The locale mapping
 * turns each supported culture into the matching file manager locale and throws for any culture it
 * has no case for.
 */
namespace Lornetec.CompareTool.Configuration
{
    using System.Collections.Generic;
    using System.Linq;
    using Lornetec.Culture;
    using Lornetec.Culture.il8n;
    using Lornetec.FileManager;
    using Lornetec.Utilities.NetFramework;

    public class FileManagerConfigProvider : IFileManagerConfigProvider
    {
        private readonly IDesktopSettingsProvider settingsProvider;
        private readonly IExtensionProvider extensionProvider;

        public FileManagerConfigProvider(
            IDesktopSettingsProvider settingsProvider,
            IExtensionProvider extensionProvider)
        {
            this.settingsProvider = settingsProvider;
            this.extensionProvider = extensionProvider;
        }

        public bool HideMinorVersionsByDefault
            => this.settingsProvider.IsSharePointHideMinorVersionsByDefaultEnabled;

        /// <summary>
        /// Materialises the extensions into a new list on every read.
        /// </summary>
        public IReadOnlyCollection<string> SupportedInputExtensions
            => this.extensionProvider.SupportedExtensions().ToList();

        /// <summary>
        /// Although typed as nullable, this never yields null here, because an unmapped culture
        /// throws instead.
        /// </summary>
        public ELocale? Locale
            => CultureManager.CurrentCulture.ToFileManagerLocale();
    }

    internal static class FileManagerLocaleExtensions
    {
        public static ELocale ToFileManagerLocale(this SupportedCulture culture)
        {
            switch (culture)
            {
                case SupportedCulture.EnUS: return ELocale.EnUS;
                case SupportedCulture.EnGB: return ELocale.EnGB;
                case SupportedCulture.CyGB: return ELocale.CyGB;
                case SupportedCulture.DaDK: return ELocale.DaDK;
                case SupportedCulture.DeDE: return ELocale.DeDE;
                case SupportedCulture.EsES: return ELocale.EsES;
                case SupportedCulture.FilPH: return ELocale.FilPH;
                case SupportedCulture.FrFR: return ELocale.FrFR;
                case SupportedCulture.ItIT: return ELocale.ItIT;
                case SupportedCulture.JaJP: return ELocale.JaJP;
                case SupportedCulture.NlNL: return ELocale.NlNL;
                case SupportedCulture.PlPL: return ELocale.PlPL;
                case SupportedCulture.PtBR: return ELocale.PtBR;
                case SupportedCulture.SvSE: return ELocale.SvSE;
                // Reached for any culture outside the fourteen mapped cases, so a new culture
                // needs its own case here.
                default: throw new Utilities.NetStandard.ExceptionHandling.InvalidCaseException(culture);
            }
        }
    }
}
