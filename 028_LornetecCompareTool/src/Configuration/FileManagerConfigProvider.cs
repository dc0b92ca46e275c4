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
        /// Snapshots the extensions into a new list on every access.
        /// </summary>
        public IReadOnlyCollection<string> SupportedInputExtensions
            => this.extensionProvider.SupportedExtensions().ToList();

        /// <summary>
        /// Never null in practice: an unmapped culture throws rather than returning null.
        /// </summary>
        public ELocale? Locale
            => CultureManager.CurrentCulture.ToFileManagerLocale();
    }

    internal static class FileManagerLocaleExtensions
    {
        /// <summary>
        /// Every SupportedCulture value must be listed; a culture added without a case throws
        /// InvalidCaseException at runtime.
        /// </summary>
        public static ELocale ToFileManagerLocale(this SupportedCulture culture)
        {
            switch (culture)
            {
                case SupportedCulture.English: return ELocale.en_US;
                case SupportedCulture.ChineseSimplified: return ELocale.zh_CN;
                case SupportedCulture.French: return ELocale.fr_FR;
                case SupportedCulture.German: return ELocale.de_DE;
                case SupportedCulture.Italian: return ELocale.it_IT;
                case SupportedCulture.Japanese: return ELocale.ja_JP;
                case SupportedCulture.Lithuanian: return ELocale.lt_LT;
                // Portuguese maps to the European locale, not Brazilian.
                case SupportedCulture.Portuguese: return ELocale.pt_PT;
                case SupportedCulture.Spanish: return ELocale.es_ES;
                case SupportedCulture.Korean: return ELocale.ko_KR;
                case SupportedCulture.ChineseTraditional: return ELocale.zh_TW;
                case SupportedCulture.Slovak: return ELocale.sk_SK;
                case SupportedCulture.Czech: return ELocale.cs_CZ;
                case SupportedCulture.Polish: return ELocale.pl_PL;
                default: throw new Utilities.NetStandard.ExceptionHandling.InvalidCaseException(culture);
            }
        }
    }
}
