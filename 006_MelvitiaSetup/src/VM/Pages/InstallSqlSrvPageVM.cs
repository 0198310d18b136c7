/*
 * Wizard page that brings a SQL Server instance named CDBSQLSERVER to a usable state through four
 * ordered checks: the instance exists in a supported version, its TCP/IP is configured, its
 * service runs, and the sa password logs in. RecheckWorker resets every flag, walks the checks
 * until the first unmet one, and then rebuilds the four Steps rows from what it reached. The
 * install, configure and start commands each run a worker through RunOperationAsync, and
 * RunAutoAsync chains the same workers without clicks. The page can move on only when all four
 * checks pass, and verified connection data goes into mainWindowVM.Parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Controls;
using Melvitia.Setup.Common;
using Melvitia.Setup.Common.MVVM;
using Melvitia.Setup.Installation;
using Melvitia.Setup.Views.Pages;

namespace Melvitia.Setup.VM.Pages
{
    class InstallSqlSrvPageVM : WizardPageVM
    {
        /// <summary>
        /// The worker classes below reach these through the page they are given, cast back to this
        /// type.
        /// </summary>
        private readonly SqlServerInstaller installer = new SqlServerInstaller();
        private readonly SqlServerInspector inspector = new SqlServerInspector();

        // ctor, job with GUI

        public InstallSqlSrvPageVM(MainWindowVM mainWindowVM)
            : base(mainWindowVM)
        {
            View = new InstallSqlSrvPageView();
            View.DataContext = this;

            InitCmds();
        }

        // wizard page basics

        public override string PageTitle => LocalStr.InstallMicrosoftSQLServer;

        /// <summary>
        /// RecheckWorker sets these flags in order and returns at the first failure, so a later
        /// flag is never true while an earlier one is false.
        /// </summary>
        public override bool CanMoveNext => IsCdbInstance && isTcpConfigured && IsServiceRunning && IsSaPwdKnown;

        /// <summary>
        /// Runs the recheck alone, with refresh: false; RefreshCmd, the sa command and the auto run
        /// reuse this method.
        /// </summary>
        public override async Task OnEnterAsync()
        {
            await RunOperationAsync(new RecheckWorker(), refresh: false);
        }

        /// <summary>
        /// The Can* properties and CanMoveNext are computed and have no setters, so every state
        /// setter calls this to re-announce them to bindings.
        /// </summary>
        public void UpdateDependedProperties()
        {
            OnPropertyChanged(nameof(CanInstallSqlSrv));
            OnPropertyChanged(nameof(CanConfigureTcp));
            OnPropertyChanged(nameof(CanSetSaPwd));
            OnPropertyChanged(nameof(CanStartService));
            OnPropertyChanged(nameof(CanMoveNext));
        }

        // CDB SqlServer instance found-able properties

        private bool isCdbInstance = false;
        public bool IsCdbInstance
        {
            get { return isCdbInstance; }
            set
            {
                isCdbInstance = value;
                OnPropertyChanged(nameof(IsCdbInstance));
                UpdateDependedProperties();
            }
        }

        /// <summary>
        /// Task captions are read from LocalStr once, when the page is constructed.
        /// </summary>
        public string cdbInstanceTask = LocalStr.SQLServerinstanceCDBSQLSERVER;
        public string CdbInstanceTask
        {
            get { return cdbInstanceTask; }
        }

        private string cdbInstanceText = null;
        public string CdbInstanceText
        {
            get { return cdbInstanceText; }
            set
            {
                cdbInstanceText = value;
                OnPropertyChanged(nameof(CdbInstanceText));
            }
        }

        /// <summary>
        /// The ...SuccPerformed flags record that a check finished without throwing, separately
        /// from what it found.
        /// </summary>
        private bool sqlSrvInstanceDetectSuccPerformed = false;

        private bool cdbInstanceFoundButNotSupported = false;

        private bool is64bitOS = false;

        private bool is64bitOSSuccPerformed = false;

        private bool isSupportedOS = false;

        private bool isSupportedOSSuccPerformed = false;

        /// <summary>
        /// Install is offered only after a successful scan found no CDBSQLSERVER instance on a
        /// 64-bit OS. The supported-version check counts too: when the major Windows version is
        /// below 10, e.g. 6 for 6.3, RecheckWorker returns before reading the bitness, so is64bitOS
        /// stays false.
        /// </summary>
        public bool CanInstallSqlSrv => !IsCdbInstance && sqlSrvInstanceDetectSuccPerformed && !CdbInstanceFoundButNotSupported && is64bitOS && is64bitOSSuccPerformed;

        /// <summary>
        /// Set when CDBSQLSERVER exists in a version that VerInfo marks unsupported; IsCdbInstance
        /// is then false as well, so neither installing nor moving on is possible.
        /// </summary>
        public bool CdbInstanceFoundButNotSupported
        {
            get { return cdbInstanceFoundButNotSupported; }
            set
            {
                cdbInstanceFoundButNotSupported = value;
                OnPropertyChanged(nameof(CdbInstanceFoundButNotSupported));
                UpdateDependedProperties();
            }
        }

        // found instance's data

        public MssqlInstanceInfo InstanceInfo { get; set; }
        /// <summary>
        /// InstanceInfo is the CDBSQLSERVER entry picked from InstanceInfos, or null when none
        /// matched.
        /// </summary>
        public List<MssqlInstanceInfo> InstanceInfos { get; set; }

        // CDB SqlServer instance TCP-configured-able properties

        private bool isTcpConfigured = false;
        public bool IsTcpConfigured
        {
            get { return isTcpConfigured; }
            set
            {
                isTcpConfigured = value;
                OnPropertyChanged(nameof(IsTcpConfigured));
                UpdateDependedProperties();
            }
        }

        public string tcpConfiguredTask = LocalStr.CDBSQLSERVERSQLServerTCPIPconfiguration;
        public string TcpConfiguredTask
        {
            get { return tcpConfiguredTask; }
        }

        private string tcpConfiguredText = null;
        public string TcpConfiguredText
        {
            get { return tcpConfiguredText; }
            set
            {
                tcpConfiguredText = value;
                OnPropertyChanged(nameof(TcpConfiguredText));
            }
        }

        /// <summary>
        /// IsCdbInstance is set only after InstanceInfo was found, so whenever this is true the
        /// workers get a non-null instance.
        /// </summary>
        public bool CanConfigureTcp => IsCdbInstance && !IsTcpConfigured;

        // CDB SqlServer instance state-able properties

        private bool isServiceRunning = false;
        public bool IsServiceRunning
        {
            get { return isServiceRunning; }
            set
            {
                isServiceRunning = value;
                OnPropertyChanged(nameof(IsServiceRunning));
                UpdateDependedProperties();
            }
        }

        public string serviceStateTask = LocalStr.SQLServerservicestate;
        public string ServiceStateTask
        {
            get { return serviceStateTask; }
        }

        private string serviceStateText = null;
        public string ServiceStateText
        {
            get { return serviceStateText; }
            set
            {
                serviceStateText = value;
                OnPropertyChanged(nameof(ServiceStateText));
            }
        }

        /// <summary>
        /// Starting is offered only after TCP is configured, matching the order RecheckWorker
        /// checks in.
        /// </summary>
        public bool CanStartService => IsCdbInstance && IsTcpConfigured && !isServiceRunning;

        // CDB SqlServer instance 'sa'-able properties

        private bool isSaPwdKnown = false;
        public bool IsSaPwdKnown
        {
            get { return isSaPwdKnown; }
            set
            {
                isSaPwdKnown = value;
                OnPropertyChanged(nameof(IsSaPwdKnown));
                UpdateDependedProperties();
            }
        }

        public string saPwdKnownTask = LocalStr.Systemadministratoraccountsapassword;
        public string SaPwdKnownTask
        {
            get { return saPwdKnownTask; }
        }

        private string saPwdKnownText = null;
        public string SaPwdKnownText
        {
            get { return saPwdKnownText; }
            set
            {
                saPwdKnownText = value;
                OnPropertyChanged(nameof(SaPwdKnownText));
            }
        }

        /// <summary>
        /// Matches RecheckWorker, which tries the sa login only after it found the service running.
        /// </summary>
        public bool CanSetSaPwd => IsCdbInstance && IsTcpConfigured && IsServiceRunning && !isSaPwdKnown;

        /// <summary>
        /// After a cancelled prompt, SaPwd can still hold an old value while SaPwdWasSet is false;
        /// the checks go by SaPwdWasSet.
        /// </summary>
        private string saPwd;
        public string SaPwd { get => saPwd; set => saPwd = value; }

        private bool saPwdWasSet;
        public bool SaPwdWasSet { get => saPwdWasSet; set => saPwdWasSet = value; }

        // commands

        public RelayCommand RefreshCmd { get; private set; }
        public RelayCommand InstallSqlSrvCmd { get; private set; }
        public RelayCommand ConfigureTcpCmd { get; private set; }
        public RelayCommand StartServiceCmd { get; private set; }
        public RelayCommand SetSaPwdCmd { get; private set; }

        private void InitCmds()
        {
            // Like every command here, it is disabled while the main window is busy.
            RefreshCmd = new RelayCommand(async o => await OnEnterAsync(),
                                          o => !mainWindowVM.IsBusy);

            InstallSqlSrvCmd = new RelayCommand(async o =>
            {
                // A missing sa password is asked for before installing; cancelling the prompt
                // leaves SaPwdWasSet false, and the second test returns before anything is
                // installed.
                if (!SaPwdWasSet) await SetSaPwdAsync();
                if (!SaPwdWasSet) return;

                await RunOperationAsync(new InstallMssqlServerWorker(), refresh: true);
            },
                                          o => !mainWindowVM.IsBusy
                                               && CanInstallSqlSrv);

            ConfigureTcpCmd = new RelayCommand(async o =>
            {
                await RunOperationAsync(new ConfigureWorker(), refresh: true);
            },
                                               o => !mainWindowVM.IsBusy
                                                    && CanConfigureTcp);

            StartServiceCmd = new RelayCommand(async o =>
            {
                await RunOperationAsync(new StartServiceWorker(), refresh: true);
            },
                                               o => !mainWindowVM.IsBusy
                                                    && CanStartService);

            SetSaPwdCmd = new RelayCommand(async o =>
            {
                // The raised busy counter disables the other commands during the prompt. The
                // recheck runs in finally before the counter drops, even when the prompt was
                // cancelled or threw.
                mainWindowVM.IncBusyCounter();
                try
                {
                    await SetSaPwdAsync();
                }
                finally
                {
                    await OnEnterAsync();
                    mainWindowVM.DecBusyCounter();
                }

            },
                                           o => !mainWindowVM.IsBusy
                                                && CanSetSaPwd);
        }

        private async Task SetSaPwdAsync()
        {
            // Item1 tells whether the dialog was confirmed and Item2 holds the entered password.
            // Only a confirmed password replaces SaPwd, while SaPwdWasSet follows the answer
            // either way.
            var pwdDialogResult = await mainWindowVM.ShowPasswordDialogAsync(SaPwd, "sa", LocalStr.databaseadministrator);
            if (pwdDialogResult.Item1)
            {
                SaPwd = pwdDialogResult.Item2;
            }
            SaPwdWasSet = pwdDialogResult.Item1;
        }

        // user-loop-free process

        public override async Task RunAutoAsync()
        {
            // Follows the manual buttons in order: install if possible, then configure TCP, start
            // the service and verify sa, each guarded by the Can* value left by the latest
            // recheck. Cancelling the install password prompt ends the whole run.
            await OnEnterAsync();

            if (CanInstallSqlSrv)
            {
                if (!SaPwdWasSet) await SetSaPwdAsync();
                if (!SaPwdWasSet) return;

                await RunOperationAsync(new InstallMssqlServerWorker(), refresh: true);
            }

            // If the instance is still not recognised after a possible install, the remaining
            // steps are skipped.
            if (IsCdbInstance)
            {
                if (CanConfigureTcp) await RunOperationAsync(new ConfigureWorker(), refresh: true);
                if (isTcpConfigured)
                {
                    if (CanStartService) await RunOperationAsync(new StartServiceWorker(), refresh: true);
                    if (IsServiceRunning)
                    {
                        if (CanSetSaPwd)
                        {
                            // Loops until sa logs in or the user answers No. Each Yes prompts
                            // again and rechecks, and the current SaPwdKnownText fills in the
                            // detection result in the message. A No leaves IsSaPwdKnown false, so
                            // CanMoveNext stays false.
                            bool reenterRequired = true;
                            while (!IsSaPwdKnown && reenterRequired)
                            {
                                var answer = await mainWindowVM.ShowDialogAsync(VM.Dialogs.DlgTypeEnum.Question,
                                                                 LocalStr.SQLServerisinstalledbutitisunabletoconnectusingsaDoyouwanttoreenterthepasswordforsa,
                                                                 string.Format(new StringBuilder()
                                                                 .AppendLine(LocalStr.FMT_DetectionresultX1)
                                                                 .AppendLine()
                                                                 .Append(LocalStr.ChoosingNowillinterruptinstallationInstallercannotcontinuewithoutcorrectsapassword)
                                                                 .ToString(), SaPwdKnownText));
                                reenterRequired = answer == VM.Dialogs.DlgReturnEnum.Yes;
                                if (reenterRequired)
                                {
                                    await SetSaPwdAsync();
                                    await OnEnterAsync();
                                }
                            }
                        }
                    }
                }
            }
        }

        // Operations: with dialog and errors

        #region Operations: with dialog and errors

        public class RecheckWorker : BaseWorker
        {
            /// <summary>
            /// Static readonly, so the localized text is read once, on first use of this worker
            /// type.
            /// </summary>
            private static readonly string WAITING_FOR_SQLSRV_INSTALL = LocalStr.WaitingforSQLServerinstallation;

            public override void Execute(PageVMBase page)
            {
                var p = (InstallSqlSrvPageVM)page;

                try
                {
                    // Preset init parameters supply the sa password only while none has been set,
                    // so a password entered later is not overwritten on a recheck.
                    if (p.mainWindowVM.InitPars.IsSet && !p.SaPwdWasSet)
                    {
                        p.SaPwd = p.mainWindowVM.InitPars.SaPwd;
                        p.SaPwdWasSet = true;
                    }

                    // Stale database results are dropped and every flag is reset before scanning,
                    // so a check that now fails cannot keep an earlier success; the property
                    // setters among them also notify bindings.
                    p.mainWindowVM.Parameters.ClearParsAboutDb();

                    p.sqlSrvInstanceDetectSuccPerformed = false;

                    p.CdbInstanceFoundButNotSupported = false;

                    p.is64bitOS = false;

                    p.is64bitOSSuccPerformed = false;

                    p.isSupportedOS = false;

                    p.isSupportedOSSuccPerformed = false;

                    p.IsCdbInstance = false;

                    p.IsTcpConfigured = false;

                    p.IsServiceRunning = false;

                    p.IsSaPwdKnown = false;

                    try
                    {
                        p.InstanceInfos = p.inspector.GetInstances();
                        p.sqlSrvInstanceDetectSuccPerformed = true;
                    }
                    catch (Exception ex)
                    {
                        // A failed scan stops all further checks; every row shows the failure, and
                        // finally still builds the steps.
                        p.mainWindowVM.ShowDialog(VM.Dialogs.DlgTypeEnum.Error,
                                                  LocalStr.FailedtodetectinstalledSqlServer,
                                                  ex.Message);
                        p.CdbInstanceText = p.TcpConfiguredText = p.ServiceStateText = p.SaPwdKnownText = LocalStr.FailedtodetectinstalledSqlServer;
                        return;
                    }

                    // Later checks overwrite only the rows they settle or block, so rows behind an
                    // earlier stop keep this waiting text, e.g. all three rows after a missing
                    // instance.
                    p.CdbInstanceText = p.TcpConfiguredText = p.ServiceStateText = p.SaPwdKnownText = WAITING_FOR_SQLSRV_INSTALL;
                    // Names are compared through ToUpper, so cdbsqlserver also matches; the first
                    // match wins.
                    p.InstanceInfo = p.InstanceInfos.FirstOrDefault(item => item.Name.ToUpper() == "CDBSQLSERVER");

                    if (p.InstanceInfo == null)
                    {
                        try
                        {
                            // A major version of 10 or higher counts as supported; 6.3 has major 6
                            // and is rejected.
                            p.isSupportedOS = Environment.OSVersion.Version.Major >= 10;
                            p.isSupportedOSSuccPerformed = true;
                        }
                        catch (Exception ex)
                        {
                            p.mainWindowVM.ShowDialog(VM.Dialogs.DlgTypeEnum.Error,
                                LocalStr.FailedToDetectOSVersion,
                                ex.Message);
                            p.CdbInstanceText = LocalStr.FailedToDetectOSVersion;
                            return;
                        }

                        if (!p.isSupportedOS)
                        {
                            p.mainWindowVM.ShowDialog(VM.Dialogs.DlgTypeEnum.Error,
                                LocalStr.OsVersionNotSupported,
                                LocalStr.OsVersionNotSupportedExplanation);
                            p.CdbInstanceText = LocalStr.OsVersionNotSupported;
                            return;
                        }

                        try
                        {
                            p.is64bitOS = Environment.Is64BitOperatingSystem;
                            p.is64bitOSSuccPerformed = true;
                        }
                        catch (Exception ex)
                        {
                            p.mainWindowVM.ShowDialog(VM.Dialogs.DlgTypeEnum.Error,
                                                      LocalStr.FailedToDetect64bitOS,
                                                      ex.Message);
                            p.CdbInstanceText = LocalStr.FailedToDetect64bitOS;
                            return;
                        }

                        if (!p.is64bitOS)
                        {
                            p.mainWindowVM.ShowDialog(VM.Dialogs.DlgTypeEnum.Error,
                                LocalStr.OSisNotX64,
                                LocalStr.OSisNotX64explanation);
                            p.CdbInstanceText = LocalStr.OSisNotX64;
                            return;
                        }

                        // No instance on a supported 64-bit OS: IsCdbInstance stays false and the
                        // SuccPerformed flags are true, so CanInstallSqlSrv becomes true.
                        p.CdbInstanceText = LocalStr.NotInstalled;
                        return;
                    }
                    // A found but unsupported instance ends the checks, with both installing and
                    // moving on blocked.
                    if (!p.InstanceInfo.VerInfo.SupportedByCDB)
                    {
                        p.CdbInstanceFoundButNotSupported = true;
                        p.CdbInstanceText = LocalStr.Installedbutoldnotsupportedversion;
                        return;
                    }

                    p.IsCdbInstance = true;
                    p.CdbInstanceText = LocalStr.Installed;

                    // The found instance and any entered sa password are published to Parameters;
                    // the password stays marked unverified until the login below succeeds.
                    p.mainWindowVM.Parameters.CorrectCdbSqlServerInstanceFound = true;
                    p.mainWindowVM.Parameters.InstanceInfo = p.InstanceInfo;

                    if (p.SaPwdWasSet)
                    {
                        p.mainWindowVM.Parameters.SaPwdSetNotVerified = true;
                        p.mainWindowVM.Parameters.SaPwd = p.SaPwd;
                    }

                    // Without TCP the checks stop here, and the service and sa rows name the TCP
                    // configuration as what they wait for.
                    if (!p.inspector.IsTcpConfigured(p.InstanceInfo))
                    {
                        p.TcpConfiguredText = LocalStr.Notconfigured;
                        p.SaPwdKnownText = p.ServiceStateText = LocalStr.WaitingforSQLServerTCPIPconfiguration;
                        return;
                    }

                    p.IsTcpConfigured = true;
                    p.TcpConfiguredText = LocalStr.Configured;

                    // The service name comes from the instance info; starting or pending states
                    // count as not running and are shown as Stopped. An exception from
                    // GetServiceState is not caught here, though finally still builds the steps.
                    if (ServiceHelper.GetServiceState(p.InstanceInfo.ServiceProgName) != ServiceBaseState.Running)
                    {
                        p.ServiceStateText = LocalStr.Stopped;
                        p.SaPwdKnownText = LocalStr.WaitingforSqlServerservicerunning;
                        return;
                    }

                    p.IsServiceRunning = true;
                    p.ServiceStateText = LocalStr.Running;

                    // Without a password the login is not attempted, and the sa row reads as not
                    // set.
                    if (!p.SaPwdWasSet)
                    {
                        p.IsSaPwdKnown = false;
                        p.SaPwdKnownText = LocalStr.Notsetyet;
                        return;
                    }

                    // Only OkForSkipCreateDb marks sa as known and stores connection data:
                    // ConnParsSaNoDb holds pars as returned, and ConnParsSa is built from
                    // pars.Clone() and given Consts.DATABASE as its database.
                    var connCheck = p.inspector.CheckAdministratorConnection(p.InstanceInfo, p.SaPwd, out var pars);
                    if (connCheck == MelvitiaDatabase.CheckConnectionToSqlServerResultEnum.OkForSkipCreateDb)
                    {
                        p.IsSaPwdKnown = true;
                        p.mainWindowVM.Parameters.SaPwdSetAndVerified = true;
                        p.mainWindowVM.Parameters.ConnParsSaNoDb = pars;
                        p.mainWindowVM.Parameters.ConnParsSa = pars.Clone();
                        p.mainWindowVM.Parameters.ConnParsSa.Database = Consts.DATABASE;
                    }

                    // Sets the sa row text for each handled result; any other value throws, with
                    // finally building the steps on the way out.
                    switch (connCheck)
                    {
                        case MelvitiaDatabase.CheckConnectionToSqlServerResultEnum.OkForSkipCreateDb:
                            p.SaPwdKnownText = LocalStr.OKcanconnecttoserver;
                            break;

                        case MelvitiaDatabase.CheckConnectionToSqlServerResultEnum.OldNotSupported:
                            p.SaPwdKnownText = LocalStr.OldnotsupportedSqlServer;
                            break;

                        case MelvitiaDatabase.CheckConnectionToSqlServerResultEnum.CantLogin:
                            p.SaPwdKnownText = LocalStr.Unabletologin;
                            break;

                        case MelvitiaDatabase.CheckConnectionToSqlServerResultEnum.CantConnect:
                            p.SaPwdKnownText = LocalStr.Sqlserverisunreachable;
                            break;

                        default:
                            throw new Exception("Error: Check connection to sql server: unexpected result.");
                    }

                }
                finally //update informations
                {
                    // Runs on every exit, early returns and exceptions included, so the list
                    // always holds four rows in check order, with SuccDone taken from the flags as
                    // they stand.
                    p.Steps.Clear();

                    p.Steps.Add(new StepInfo
                    {
                        Task = p.CdbInstanceTask,
                        Result = p.CdbInstanceText,
                        SuccDone = p.IsCdbInstance
                    });
                    p.Steps.Add(new StepInfo
                    {
                        Task = p.TcpConfiguredTask,
                        Result = p.TcpConfiguredText,
                        SuccDone = p.IsTcpConfigured
                    });
                    p.Steps.Add(new StepInfo
                    {
                        Task = p.ServiceStateTask,
                        Result = p.ServiceStateText,
                        SuccDone = p.IsServiceRunning
                    });
                    p.Steps.Add(new StepInfo
                    {
                        Task = p.SaPwdKnownTask,
                        Result = p.SaPwdKnownText,
                        SuccDone = p.IsSaPwdKnown
                    });
                }

            }
        }

        public class InstallMssqlServerWorker : BaseWorker
        {
            public override void Execute(PageVMBase page)
            {
                var p = (InstallSqlSrvPageVM)page;
                // Passes the sa password that the install command or auto run made sure was set.
                p.installer.Install(p.SaPwd);
            }
        }

        public class ConfigureWorker : BaseWorker
        {
            public override void Execute(PageVMBase page)
            {
                var p = (InstallSqlSrvPageVM)page;
                // Passes the found instance together with all scanned instances.
                p.installer.ConfigureTcp(p.InstanceInfo, p.InstanceInfos);
            }
        }

        public class StartServiceWorker : BaseWorker
        {
            public override void Execute(PageVMBase page)
            {
                var p = (InstallSqlSrvPageVM)page;
                // Starts the service of the found CDBSQLSERVER instance.
                p.installer.StartService(p.InstanceInfo);
            }
        }

        #endregion

    }
}
