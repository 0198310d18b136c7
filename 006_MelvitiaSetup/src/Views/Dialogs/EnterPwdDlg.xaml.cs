using System.Windows.Controls;

namespace Melvitia.Setup.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for EnterPwdDlg.xaml
    /// </summary>
    public partial class EnterPwdDlg : UserControl
    {
        /// <summary>
        /// Dialog for entering a password.
        /// </summary>
        public EnterPwdDlg()
        {
            InitializeComponent();
        }
    }
}
