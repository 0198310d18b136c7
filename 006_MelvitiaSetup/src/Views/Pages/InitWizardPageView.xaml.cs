using System.Windows.Controls;

namespace Melvitia.Setup.Views.Pages
{
    /// <summary>
    /// Interaction logic for InitWizardPageView.xaml
    /// </summary>
    public partial class InitWizardPageView : UserControl
    {
        /// <summary>
        /// First wizard page shown at initialisation.
        /// </summary>
        public InitWizardPageView()
        {
            InitializeComponent();
        }
    }
}
