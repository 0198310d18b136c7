/*
 * Page view code-behind that only loads its XAML layout on construction.
 */
using System.Windows.Controls;

namespace Melvitia.Setup.Views.Pages
{
    public partial class FirewallRulesPageView : UserControl
    {
        public FirewallRulesPageView()
        {
            InitializeComponent();
        }
    }
}
