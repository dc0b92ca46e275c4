/*
 * Maps ten SupportedCulture values to the ELocale values of the same name through one extension
 * method.
 */
using Lornetec.Culture;
using ElraVan.WebHost;
using Lornetec.Utilities.NetStandard.ExceptionHandling;

namespace Localization
{
    internal static class CultureMapping
    {
        #region Public Methods

        /// <summary>
        /// Called as culture.ToLocale(); for example SupportedCulture.DeDE yields ELocale.DeDE.
        /// </summary>
        public static ELocale ToLocale(this SupportedCulture e)
        {
            switch (e)
            {
                case SupportedCulture.EnUS: return ELocale.EnUS;
                case SupportedCulture.DeDE: return ELocale.DeDE;
                case SupportedCulture.FrFR: return ELocale.FrFR;
                case SupportedCulture.PlPL: return ELocale.PlPL;
                case SupportedCulture.FilPH: return ELocale.FilPH;
                case SupportedCulture.EsES: return ELocale.EsES;
                case SupportedCulture.JaJP: return ELocale.JaJP;
                case SupportedCulture.NlNL: return ELocale.NlNL;
                case SupportedCulture.PtBR: return ELocale.PtBR;
                case SupportedCulture.SvSE: return ELocale.SvSE;
                // Any SupportedCulture value without a case above, such as a newly added member or
                // an unlisted cast integer, throws InvalidCaseException here.
                default: throw new InvalidCaseException(e);
            }
        }

        #endregion
    }
}
