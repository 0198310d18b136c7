/*
 * Lets the user start the bundled installers by hand: SQL Server Express setup, the database
 * installer and the database viewer. Each command goes through RunAsync. RunAsync marks the main
 * window busy and hides it, runs the launcher on a thread pool thread, then shows the window
 * again. While one launch is in progress, all three commands are disabled by their IsBusy checks.
 */
using Melvitia.Setup.Common.MVVM;
using Melvitia.Setup.Installation;
using Melvitia.Setup.VM.Dialogs;
using Melvitia.Setup.Views.Pages;
using System;
using System.Threading.Tasks;

namespace Melvitia.Setup.VM.Pages
{
    public class ManualPageVM : PageVMBase
    {
        private readonly ManualInstallerLauncher launcher = new ManualInstallerLauncher();

        public ManualPageVM(MainWindowVM mainWindowVM) : base(mainWindowVM)
        {
            View = new ManualPageView();
            View.DataContext = this;
            InitCmds();
        }

        public override bool MoveBackBtnVisible
        {
            get { return true; }
        }

        public override bool QuitBtnVisible
        {
            get { return true; }
        }

        public override string PageTitle
        {
            get { return LocalStr.Manuallyruninstallers; }
        }

        public RelayCommand MssqlCmd { get; private set; }
        public RelayCommand CdbCmd { get; private set; }
        public RelayCommand DbViewerCmd { get; private set; }

        private void InitCmds()
        {
            MssqlCmd = new RelayCommand(async o =>
            {
                // The relative path is passed to ManualInstallerLauncher.Run unchanged.
                await RunAsync(@"SQLEXPR2022x64_ExpressAdv_ENU\SETUP.exe");
            }, (o) =>
            {
                return !mainWindowVM.IsBusy;
            });

            CdbCmd = new RelayCommand(async o =>
            {
                await RunAsync(@"SYSTEM\MelvitiaDatabase.exe");
            }, (o) =>
            {
                return !mainWindowVM.IsBusy;
            });

            DbViewerCmd = new RelayCommand(async o =>
            {
                await RunAsync(@"SYSTEM\DBViewer.exe");
            }, (o) =>
            {
                return !mainWindowVM.IsBusy;
            });
        }

        private async Task RunAsync(string filename)
        {
            // The busy counter is raised before anything else, and the outer finally lowers it on
            // every path, so the counter stays balanced even when the error dialog is shown.
            mainWindowVM.IncBusyCounter();
            try
            {
                try
                {
                    mainWindowVM.Window.Hide();
                    try
                    {
                        // Task.Run keeps the UI thread free while launcher.Run blocks. The await
                        // then returns to the UI thread, which the following Show call needs.
                        await Task.Run(() =>
                        {
                            launcher.Run(filename);
                        });
                    }
                    finally
                    {
                        // The window comes back before any error dialog, even when the launcher
                        // throws.
                        mainWindowVM.Window.Show();
                    }
                }
                catch (Exception ex)
                {
                    // Launch failures are only shown and are not rethrown.
                    await mainWindowVM.ShowDialogAsync(DlgTypeEnum.Error, LocalStr.Error, ex.Message);
                }
            }
            finally
            {
                mainWindowVM.DecBusyCounter();
            }
        }
    }
}
