using System.Globalization;

namespace Melvitia.Setup.VM
{
    /// <summary>
    /// The user interface language chosen for the wizard.
    /// </summary>
    public static class LanguageGlob
    {
        public static CultureInfo SelectedCulture { get; set; } = CultureInfo.CurrentUICulture;
    }
}
