using System.Windows;

namespace Melvitia.Setup
{
    /// <summary>
    /// The setup's start: shows the wizard's main window.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            MainWindow = new MainWindow();
            MainWindow.Show();
        }
    }
}
