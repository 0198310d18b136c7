using System.Windows.Controls;

namespace Melvitia.Setup.Views.Pages
{
    /// <summary>
    /// Interaction logic for ManualPageView.xaml
    /// </summary>
    public partial class ManualPageView : UserControl
    {
        /// <summary>
        /// Page for manual configuration steps.
        /// </summary>
        public ManualPageView()
        {
            InitializeComponent();
        }
    }
}
