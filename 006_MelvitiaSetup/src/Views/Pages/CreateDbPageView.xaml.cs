/*
 * Page view code-behind that only loads its XAML layout when constructed.
 */
using System.Windows.Controls;

namespace Melvitia.Setup.Views.Pages
{
    public partial class CreateDbPageView : UserControl
    {
        public CreateDbPageView()
        {
            InitializeComponent();
        }
    }
}
