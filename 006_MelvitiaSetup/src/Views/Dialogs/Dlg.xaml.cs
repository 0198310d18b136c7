using System.Windows.Controls;

namespace Melvitia.Setup.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for Dlg.xaml
    /// </summary>
    public partial class Dlg : UserControl
    {
        /// <summary>
        /// Markup is loaded here; no other logic.
        /// </summary>
        public Dlg()
        {
            InitializeComponent();
        }
    }
}
