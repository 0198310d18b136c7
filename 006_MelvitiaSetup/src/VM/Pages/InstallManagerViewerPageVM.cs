/*
 * Runs the wizard page that installs the database manager and viewer and then configures them from
 * the main window's parameters. Progress is held in two in-memory flags, which the nested workers
 * set only after the installer call returns, so a failed call leaves its flag false. OnEnterAsync
 * turns those flags into status texts and Steps rows and does not query the system. Configuration
 * becomes available only after installation, and the wizard can advance once both are done.
 */
using System;
using System.Threading.Tasks;
using Melvitia.Setup.Views.Pages;
using Melvitia.Setup.Common.MVVM;
using Melvitia.Setup.VM.Pages;
using Melvitia.Setup.VM.Dialogs;
using Melvitia.Setup.Installation;

namespace Melvitia.Setup.VM.Pages
{
    class InstallManagerViewerPageVM : WizardPageVM
    {
        private bool isInstalledDbmDbv = false;
        private string installDbmDbvTask = LocalStr.DBManagerandDBViewerinstallation;
        private string installDbmDbvText;
        private readonly ManagerViewerInstaller installer = new ManagerViewerInstaller();

        private bool isDbmDbvConfigured = false;
        private string dbmDbvConfiguredTask = LocalStr.ConfigureDBManagerandDBViewerconnectionparametersforcurrentwindowsuser;
        private string dbmDbvConfiguredText;


        public InstallManagerViewerPageVM(MainWindowVM mainWindowVM) : base(mainWindowVM)
        {
            View = new InstallManagerViewerPageView();
            View.DataContext = this;
            InitCmds();
        }

        public override string PageTitle { get { return LocalStr.InstallDatabaseManagerDatabaseandViewer; } }

        public override bool CanMoveNext { get { return IsInstalledDbmDbv && IsDbmDbvConfigured; } }

        /// <summary>
        /// Sets the flag only after Install returns, so an exception leaves the step open for
        /// another try.
        /// </summary>
        public class InstallDbmDbvWorker : BaseWorker
        {
            public override void Execute(PageVMBase page)
            {
                var vm = (InstallManagerViewerPageVM)page;
                {
                    vm.installer.Install();
                    vm.IsInstalledDbmDbv = true;
                }
            }
        }
        /// <summary>
        /// Passes the main window's parameters to the installer; the flag is set only if Configure
        /// returns.
        /// </summary>
        public class ConfigureDbmDbvWorker : BaseWorker
        {
            public override void Execute(PageVMBase page)
            {
                var vm = (InstallManagerViewerPageVM)page;
                {
                    vm.installer.Configure(vm.mainWindowVM.Parameters);
                    vm.IsDbmDbvConfigured = true;
                }
            }
        }

        /// <summary>
        /// Runs synchronously despite the Task return type. The finally block runs before the
        /// completed task is handed back, so Steps is rebuilt on every call, even if setting a text
        /// throws.
        /// </summary>
        public override Task OnEnterAsync()
        {
            try
            {
                // Before installation, the configure row shows that it is waiting for the install,
                // not for configuration.
                if (!IsInstalledDbmDbv)
                {
                    InstallDbmDbvText = LocalStr.Waitingforinstall;
                    DbmDbvConfiguredText = LocalStr.WaitingforDBManagerDBViewerinstall;
                }
                else
                {
                    InstallDbmDbvText = LocalStr.Installed;

                    if (!IsDbmDbvConfigured)
                        DbmDbvConfiguredText = LocalStr.Waitingforconfigure;
                    else
                        DbmDbvConfiguredText = LocalStr.Configured;
                }

                return Task.CompletedTask;
            }
            finally
            {
                // Rebuilds the two rows in fixed order, install first and configure second.
                Steps.Clear();
                Steps.Add(new StepInfo { Task = InstallDbmDbvTask, Result = InstallDbmDbvText, SuccDone = IsInstalledDbmDbv });
                Steps.Add(new StepInfo { Task = DbmDbvConfiguredTask, Result = DbmDbvConfiguredText, SuccDone = IsDbmDbvConfigured });
            }
        }

        /// <summary>
        /// The Can* properties and CanMoveNext are computed and have no backing field, so the flag
        /// setters call this to notify bindings.
        /// </summary>
        public void UpdateDependedProperties()
        {
            OnPropertyChanged(nameof(CanInstallDbmDbv));
            OnPropertyChanged(nameof(CanConfigureDbmDbv));
            OnPropertyChanged(nameof(CanMoveNext));
        }

        public bool IsInstalledDbmDbv
        {
            get => isInstalledDbmDbv;
            set
            {
                isInstalledDbmDbv = value;
                OnPropertyChanged(nameof(IsInstalledDbmDbv));
                UpdateDependedProperties();
            }
        }

        public string InstallDbmDbvTask => installDbmDbvTask;

        public string InstallDbmDbvText
        {
            get => installDbmDbvText;
            set { installDbmDbvText = value; OnPropertyChanged(nameof(InstallDbmDbvText)); }
        }

        public bool CanInstallDbmDbv { get { return !IsInstalledDbmDbv; } }


        public bool IsDbmDbvConfigured
        {
            get => isDbmDbvConfigured;
            set
            {
                isDbmDbvConfigured = value;
                OnPropertyChanged(nameof(IsDbmDbvConfigured));
                UpdateDependedProperties();
            }
        }

        public string DbmDbvConfiguredTask => dbmDbvConfiguredTask;

        public string DbmDbvConfiguredText
        {
            get => dbmDbvConfiguredText;
            set { dbmDbvConfiguredText = value; OnPropertyChanged(nameof(DbmDbvConfiguredText)); }
        }

        /// <summary>
        /// Configure is offered only after installation and only until configuration is done.
        /// </summary>
        public bool CanConfigureDbmDbv { get { return IsInstalledDbmDbv && !IsDbmDbvConfigured; } }



        public RelayCommand InstalDbmDbvCmd { get; private set; }
        public RelayCommand ConfigureDbmDbvCmd { get; private set; }

        /// <summary>
        /// Each command is disabled while the main window is busy or while its step is not
        /// available.
        /// </summary>
        public void InitCmds()
        {
            InstalDbmDbvCmd = new RelayCommand(
                async o => await this.RunOperationAsync(new InstallDbmDbvWorker(), true),
                o => !mainWindowVM.IsBusy && this.CanInstallDbmDbv);

            ConfigureDbmDbvCmd = new RelayCommand(
                async o => await this.RunOperationAsync(new ConfigureDbmDbvWorker(), true),
                o => !mainWindowVM.IsBusy && this.CanConfigureDbmDbv);
        }

        /// <summary>
        /// Unattended run: refresh the texts, install if not yet done, stop if installation is
        /// still not marked done, then configure if allowed.
        /// </summary>
        public override async Task RunAutoAsync()
        {
            await OnEnterAsync();
            if (CanInstallDbmDbv)
                await this.RunOperationAsync(new InstallDbmDbvWorker(), true);
            if (!IsInstalledDbmDbv)
                return;
            if (CanConfigureDbmDbv)
                await this.RunOperationAsync(new ConfigureDbmDbvWorker(), true);
        }
    }
}
