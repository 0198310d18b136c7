/*
 * Page view code-behind that only loads its XAML layout on construction. It imports the dialogs
 * namespace but uses nothing from it here.
 */
using Melvitia.Setup.Views.Dialogs;
using System.Windows.Controls;

namespace Melvitia.Setup.Views.Pages
{
    /// <summary>
    /// Interaction logic for PrerequisitiesPageView.xaml
    /// </summary>
    public partial class PrerequisitiesPageView : UserControl
    {
        public PrerequisitiesPageView()
        {
            InitializeComponent();
        }
    }
}
