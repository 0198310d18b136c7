using System.Windows.Controls;

namespace Melvitia.Setup.Views.Pages
{
    /// <summary>
    /// Interaction logic for WelcomePageView.xaml
    /// </summary>
    public partial class WelcomePageView : UserControl
    {
        /// <summary>
        /// Opening welcome page of the wizard.
        /// </summary>
        public WelcomePageView()
        {
            InitializeComponent();
        }
    }
}
