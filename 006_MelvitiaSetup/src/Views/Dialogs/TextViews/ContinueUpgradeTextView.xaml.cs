/*
 * Code-behind for a text view control that only loads its XAML-defined content when constructed.
 */
using System.Windows.Controls;

namespace Melvitia.Setup.Views.Dialogs.TextViews
{
    /// <summary>
    /// Interaction logic for ContinueUpgradeTextView.xaml
    /// </summary>
    public partial class ContinueUpgradeTextView : UserControl
    {
        public ContinueUpgradeTextView()
        {
            InitializeComponent();
        }
    }
}
