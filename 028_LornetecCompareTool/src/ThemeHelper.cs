/*
 * Picks the icon path and swaps the green and blue theme resource dictionaries in the
 * application's merged dictionaries according to the stored Theme setting, compared as exact,
 * case-sensitive strings. SetDefaultTheme applies the stored value, while SetTheme compares a
 * requested value with the stored one and never writes the setting itself. Both switching methods
 * log and swallow any exception, so a failure never reaches the caller.
 */
using Hardcodet.Wpf.TaskbarNotification;
using log4net;
using System;
using System.Windows;
using Lornetec.CompareTool.Configuration;

namespace Lornetec.CompareTool
{
    public class ThemeHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ThemeHelper));

        /// <summary>
        /// Returns the icon path depending on the current theme.
        /// </summary>
        public static string GetIconPath()
        {
            // Any value other than exactly "Green", including an empty one, yields the blue icon.
            return Configuration.Settings.Theme.Value == @"Green"
                ? @"Resources/lornetec.ico"
                : @"Resources/lornetec-blue.ico";
        }
        public static void SetDefaultTheme()
        {
            try
            {
                //Load and apply the current settings theme.
                string currentTheme = Configuration.Settings.Theme.Value;
                // Only a stored "Green" triggers a change, which removes the blue dictionary and
                // adds the green one. "Blue", an empty value or any other value leaves the
                // dictionaries as they are.
                if (!string.IsNullOrEmpty(currentTheme))
                {
                    if (currentTheme == @"Green")
                    {
                        var greenThemeDic = (ResourceDictionary)Application.LoadComponent(new Uri("Styles/ThemeGreen.xaml", UriKind.Relative));
                        var blueThemeDic = (ResourceDictionary)Application.LoadComponent(new Uri("Styles/ThemeBlue.xaml", UriKind.Relative));
                        Application.Current.Resources.MergedDictionaries.Remove(blueThemeDic);
                        Application.Current.Resources.MergedDictionaries.Add(greenThemeDic);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(@"Unable to setup theme.", e);
            }
        }

        /// <summary>
        /// Sets application theme.
        /// </summary>
        /// <param name="themeValue">Expected values Green or blue</param>
        public static void SetTheme(string themeValue)
        {
            try
            {   
                //Load and apply the current settings theme.
                string currentTheme = Configuration.Settings.Theme.Value;
                // This switches only when the requested theme differs from the stored one: Green
                // over a stored Blue, or Blue over a stored Green. A request equal to the stored
                // value, or any other string, does nothing.
                if (!string.IsNullOrEmpty(themeValue) && themeValue == @"Green" && currentTheme == @"Blue")
                {
                    var greenThemeDic = (ResourceDictionary)Application.LoadComponent(new Uri("Styles/ThemeGreen.xaml", UriKind.Relative));
                    var blueThemeDic = (ResourceDictionary)Application.LoadComponent(new Uri("Styles/ThemeBlue.xaml", UriKind.Relative));
                    Application.Current.Resources.MergedDictionaries.Remove(blueThemeDic);
                    Application.Current.Resources.MergedDictionaries.Add(greenThemeDic);
                }
                else if (!string.IsNullOrEmpty(themeValue) && themeValue == @"Blue" && currentTheme == @"Green")
                {
                    var greenThemeDic = (ResourceDictionary)Application.LoadComponent(new Uri("Styles/ThemeGreen.xaml", UriKind.Relative));
                    var blueThemeDic = (ResourceDictionary)Application.LoadComponent(new Uri("Styles/ThemeBlue.xaml", UriKind.Relative));
                    // This mirrors the green branch with the roles swapped: green is removed and
                    // blue is added.
                    Application.Current.Resources.MergedDictionaries.Remove(greenThemeDic);
                    Application.Current.Resources.MergedDictionaries.Add(blueThemeDic);
                }
            }
            catch (Exception e)
            {
                Log.Error(@"Unable to setup theme.", e);
            }
        }
    }
}
