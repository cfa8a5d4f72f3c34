using System.Globalization;
using System.Threading;
using KVM.GUI.Localization;
using KVM.Protocol;

namespace KVM.GUI.ViewModel
{
    /// <summary>
    /// Finds the view models for the views.
    /// </summary>
    internal class ViewModelLocator
    {
        /// <summary>
        /// Shows the texts in the language of the tag (e.g. "en-GB") from now on and keeps it as
        /// the default language of the settings.
        /// </summary>
        public static void SetApplicationLanguage(string ietfLanguageTag)
        {
            CultureInfo culture = CultureInfo.GetCultureInfoByIetfLanguageTag(ietfLanguageTag);
            Strings.Culture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            GlobalSettings.Current.DefaultLanguageCode = ietfLanguageTag;
        }
    }
}
