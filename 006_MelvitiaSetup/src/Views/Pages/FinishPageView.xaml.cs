using System.Windows.Controls;

namespace Melvitia.Setup.Views.Pages
{
    /// <summary>
    /// Interaction logic for FinishPageView.xaml
    /// </summary>
    public partial class FinishPageView : UserControl
    {
        /// <summary>
        /// Final wizard page after completion.
        /// </summary>
        public FinishPageView()
        {
            InitializeComponent();
        }
    }
}
