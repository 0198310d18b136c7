/*
 * Drives the wizard page that sets up four services in a fixed chain: SOAP, then Datalink, then
 * AlrmNtfr, then WebViewer. Each step is enabled only once every earlier one reports prepared.
 * CheckerWorker copies the page's flags, texts and ports into a ServiceCheckResult and lets the
 * shared ServiceInstaller update it. It then copies the result back, which refreshes the Can*
 * properties and rebuilds the Steps list. The Prepare commands and the automatic run pass
 * configure workers to RunOperationAsync, and the page can advance only when all four flags are
 * true.
 */
using Melvitia.Setup.Common.MVVM;
using Melvitia.Setup.Installation;
using Melvitia.Setup.Views.Pages;
using System;
using System.Threading.Tasks;

namespace Melvitia.Setup.VM.Pages
{
    class ConfigureServicesPageVM : WizardPageVM
    {
        /// <summary>
        /// A single installer instance is shared by every worker of this page, so Check and all the
        /// Configure calls act through the same object.
        /// </summary>
        readonly ServiceInstaller installer = new ServiceInstaller();

        public ConfigureServicesPageVM(MainWindowVM mainWindowVM) : base(mainWindowVM)
        {
            View = new ConfigureServicesPageView();
            View.DataContext = this;

            // InitCmds must run here because the command properties stay null until it does.
            InitCmds();
        }

        public override string PageTitle => LocalStr.ConfigureSOAPServiceAlarmNotifierServiceAndDatalinkService;

        /// <summary>
        /// Every flag setter raises PropertyChanged for this through UpdateDependedProperties, so
        /// the wizard's Next state follows each check.
        /// </summary>
        public override bool CanMoveNext => IsSoapSrvPrepared &&
                                            IsDatalinkSvcPrepared &&
                                            IsAlrmNtfrSvcPrepared &&
                                            IsWebViewerSvcPrepared;

        /// <summary>
        /// Entering or refreshing the page only checks the current state of the services and
        /// configures nothing.
        /// </summary>
        public override async Task OnEnterAsync()
        {
            await RunOperationAsync(new CheckerWorker(), false);
        }

        /// <summary>
        /// Every Is*Prepared setter calls this because the Can* getters and CanMoveNext are
        /// computed from those flags, and their bindings would go stale otherwise. For example,
        /// setting IsSoapSrvPrepared to true turns CanPrepareSoapSrv false and can turn
        /// CanPrepareDatalinkSvc true.
        /// </summary>
        public void UpdateDependedProperties()
        {
            OnPropertyChanged(nameof(CanPrepareSoapSrv));
            OnPropertyChanged(nameof(CanPrepareAlrmNtfrSvc));
            OnPropertyChanged(nameof(CanPrepareDatalinkSvc));
            OnPropertyChanged(nameof(CanPrepareWebViewerSvc));

            OnPropertyChanged(nameof(CanMoveNext));
        }

        #region SOAP

        bool isSoapSrvPrepared;
        public bool IsSoapSrvPrepared
        {
            get => isSoapSrvPrepared;
            set
            {
                // Notifications are raised even when the value is unchanged, so a recheck that
                // copies back the same value still refreshes the dependent bindings.
                isSoapSrvPrepared = value;
                OnPropertyChanged(nameof(IsSoapSrvPrepared));

                UpdateDependedProperties();
            }
        }

        /// <summary>
        /// This fixed localized label becomes the Task of the first row in Steps.
        /// </summary>
        string soapSrvTask = LocalStr.ConfigureAndStartSOAPService;
        public string SoapSrvTask => soapSrvTask;

        string soapSrvText;
        public string SoapSrvText
        {
            get => soapSrvText;
            set
            {
                soapSrvText = value;
                OnPropertyChanged(nameof(SoapSrvText));
            }
        }

        /// <summary>
        /// SOAP heads the chain, so it depends on no other service and is blocked only once it is
        /// already prepared.
        /// </summary>
        public bool CanPrepareSoapSrv => !IsSoapSrvPrepared;

        /// <summary>
        /// These port properties raise no change notification and only make the round trip through
        /// CheckerWorker to the installer and back.
        /// </summary>
        public int SoapSrvPort { get; set; }
        public int SoapSrvSslPort { get; set; }

        #endregion

        #region DATALINK

        bool isDatalinkSvcPrepared;
        public bool IsDatalinkSvcPrepared
        {
            get => isDatalinkSvcPrepared;
            set
            {
                isDatalinkSvcPrepared = value;
                OnPropertyChanged(nameof(IsDatalinkSvcPrepared));

                UpdateDependedProperties();
            }
        }

        string datalinkSvcTask = LocalStr.ConfigureandstartDatalinkService;
        public string DatalinkSvcTask => datalinkSvcTask;

        string datalinkSvcText;
        public string DatalinkSvcText
        {
            get => datalinkSvcText;
            set
            {
                datalinkSvcText = value;
                OnPropertyChanged(nameof(DatalinkSvcText));
            }
        }

        /// <summary>
        /// Datalink depends on SOAP, so while SOAP is unprepared this is false whatever Datalink's
        /// own flag says.
        /// </summary>
        public bool CanPrepareDatalinkSvc => IsSoapSrvPrepared && !IsDatalinkSvcPrepared;

        public int DatalinkSvcDiagPort { get; set; }
        public int DatalinkSvcDevSrvPort { get; set; }

        #endregion

        #region ALRM_NTFR

        bool isAlrmNtfrSvcPrepared;
        public bool IsAlrmNtfrSvcPrepared
        {
            get => isAlrmNtfrSvcPrepared;
            set
            {
                isAlrmNtfrSvcPrepared = value;
                OnPropertyChanged(nameof(IsAlrmNtfrSvcPrepared));

                UpdateDependedProperties();
            }
        }

        string alrmNtfrTask = LocalStr.ConfigureandstartAlarmNotifierService;
        public string AlrmNtfrTask => alrmNtfrTask;

        string alrmNtfrSvcText;
        public string AlrmNtfrSvcText
        {
            get => alrmNtfrSvcText;
            set
            {
                alrmNtfrSvcText = value;
                OnPropertyChanged(nameof(AlrmNtfrSvcText));
            }
        }

        /// <summary>
        /// This requires both SOAP and Datalink to be prepared, which keeps the chain order.
        /// </summary>
        public bool CanPrepareAlrmNtfrSvc => IsSoapSrvPrepared && IsDatalinkSvcPrepared && !IsAlrmNtfrSvcPrepared;

        public int AlrmNtfrSvcDiagPort { get; set; }

        #endregion

        #region WEB VIEWER

        bool isWebViewerSvcPrepared;
        public bool IsWebViewerSvcPrepared
        {
            get => isWebViewerSvcPrepared;
            set
            {
                isWebViewerSvcPrepared = value;
                OnPropertyChanged(nameof(IsWebViewerSvcPrepared));

                UpdateDependedProperties();
            }
        }

        /// <summary>
        /// The label depends on START_CDB_WEB_VIEWER_SERVICE: when it is true the step reads as
        /// configure-and-start, otherwise as configure only.
        /// </summary>
        public string WebViewerTask => Common.Consts.START_CDB_WEB_VIEWER_SERVICE ?
            LocalStr.ConfiugreAndStartWebViewer:
            LocalStr.ConfigureWebViewer;

        string webViewerSvcText;
        public string WebViewerSvcText
        {
            get => webViewerSvcText;
            set
            {
                webViewerSvcText = value;
                OnPropertyChanged(nameof(WebViewerSvcText));
            }
        }

        /// <summary>
        /// This is the last link and is true only when the three earlier services are prepared and
        /// WebViewer is not. For example, with SOAP and Datalink prepared but AlrmNtfr not, it is
        /// false.
        /// </summary>
        public bool CanPrepareWebViewerSvc => IsSoapSrvPrepared &&
            IsDatalinkSvcPrepared &&
            IsAlrmNtfrSvcPrepared && !
            IsWebViewerSvcPrepared;

        public int WebViewerSvcPort { get; set; }

        #endregion

        public RelayCommand RefreshCmd { get; private set; }
        public RelayCommand PrepareSoapSrvCmd { get; private set; }
        public RelayCommand PrepareDatalinkSvcCmd { get; private set; }
        public RelayCommand PrepareAlrmNtfrSvcCmd { get; private set; }
        public RelayCommand PrepareWebViewerSvcCmd { get; private set; }

        /// <summary>
        /// Each Prepare command is enabled only while the main window is not busy and its Can*
        /// property allows it. RefreshCmd needs only the not-busy condition.
        /// </summary>
        public void InitCmds()
        {
            RefreshCmd = new RelayCommand(async (o) => { await OnEnterAsync(); }, (o) => !mainWindowVM.IsBusy);
            PrepareSoapSrvCmd = new RelayCommand(async (o) => { await RunOperationAsync(new ConfigureSoapSvcWorker(), true); }, (o) => !mainWindowVM.IsBusy && CanPrepareSoapSrv);
            PrepareDatalinkSvcCmd = new RelayCommand(async (o) => { await RunOperationAsync(new ConfigureDatalinkSvcWorker(), true); }, (o) => !mainWindowVM.IsBusy && CanPrepareDatalinkSvc);
            PrepareAlrmNtfrSvcCmd = new RelayCommand(async (o) => { await RunOperationAsync(new ConfigureAlarmNtfrSvcWorker(), true); }, (o) => !mainWindowVM.IsBusy && CanPrepareAlrmNtfrSvc);
            PrepareWebViewerSvcCmd = new RelayCommand(async (o) => { await RunOperationAsync(new ConfigureWebViewerSvcWorker(), true); }, (o) => !mainWindowVM.IsBusy && CanPrepareWebViewerSvc);
        }

        /// <summary>
        /// Automatic mode checks first and then tries each service in chain order, skipping any
        /// that is already prepared because its Can* is false. After each attempt the flag is read
        /// again, and if that service is still unprepared the method returns, so no later service
        /// is attempted.
        /// </summary>
        public override async Task RunAutoAsync()
        {
            await OnEnterAsync();

            if (CanPrepareSoapSrv)
            {
                await RunOperationAsync(new ConfigureSoapSvcWorker(), true);
            }

            if (!IsSoapSrvPrepared)
                return;

            if (CanPrepareDatalinkSvc)
            {
                await RunOperationAsync(new ConfigureDatalinkSvcWorker(), true);
            }

            if (!IsDatalinkSvcPrepared)
                return;

            if (CanPrepareAlrmNtfrSvc)
            {
                await RunOperationAsync(new ConfigureAlarmNtfrSvcWorker(), true);
            }

            if (!IsAlrmNtfrSvcPrepared)
                return;

            if (CanPrepareWebViewerSvc)
            {
                await RunOperationAsync(new ConfigureWebViewerSvcWorker(), true);
            }
        }

        public class CheckerWorker : BaseWorker
        {
            public override void Execute(PageVMBase page)
            {
                // The cast assumes the worker runs for a ConfigureServicesPageVM; any other page
                // type throws InvalidCastException.
                var _page = (ConfigureServicesPageVM)page;

                // The result is seeded with the page's current values, so anything Check leaves
                // untouched keeps its previous value.
                ServiceCheckResult ret = new ServiceCheckResult()
                {
                    IsSoapSrvPrepared = _page.IsSoapSrvPrepared,
                    IsDatalinkSvcPrepared = _page.IsDatalinkSvcPrepared,
                    IsAlrmNtfrSvcPrepared = _page.IsAlrmNtfrSvcPrepared,
                    IsWebViewerSvcPrepared = _page.IsWebViewerSvcPrepared,

                    SoapSrvText = _page.SoapSrvText,
                    DatalinkSvcText = _page.DatalinkSvcText,
                    AlrmNtfrSvcText = _page.AlrmNtfrSvcText,
                    WebViewerSvcText = _page.WebViewerSvcText,

                    SoapSrvPort = _page.SoapSrvPort,
                    SoapSrvSslPort = _page.SoapSrvSslPort,

                    DatalinkSvcDiagPort = _page.DatalinkSvcDiagPort,
                    DatalinkSvcDevSrvPort = _page.DatalinkSvcDevSrvPort,

                    AlrmNtfrSvcDiagPort = _page.AlrmNtfrSvcDiagPort,

                    WebViewerSvcPort = _page.WebViewerSvcPort
                };

                // The finally block copies the result back even when Check throws, so values
                // filled in before the failure still reach the page and Steps is still rebuilt.
                try
                {
                    _page.installer.Check(_page.mainWindowVM.Parameters, ret);
                }
                finally
                {
                    // Each of these setters fires UpdateDependedProperties, so the Can* properties
                    // and CanMoveNext are re-evaluated after every assignment.
                    _page.IsSoapSrvPrepared = ret.IsSoapSrvPrepared;
                    _page.IsDatalinkSvcPrepared = ret.IsDatalinkSvcPrepared;
                    _page.IsAlrmNtfrSvcPrepared = ret.IsAlrmNtfrSvcPrepared;
                    _page.IsWebViewerSvcPrepared = ret.IsWebViewerSvcPrepared;

                    _page.SoapSrvText = ret.SoapSrvText;
                    _page.DatalinkSvcText = ret.DatalinkSvcText;
                    _page.AlrmNtfrSvcText = ret.AlrmNtfrSvcText;
                    _page.WebViewerSvcText = ret.WebViewerSvcText;

                    _page.SoapSrvPort = ret.SoapSrvPort;
                    _page.SoapSrvSslPort = ret.SoapSrvSslPort;

                    _page.DatalinkSvcDiagPort = ret.DatalinkSvcDiagPort;
                    _page.DatalinkSvcDevSrvPort = ret.DatalinkSvcDevSrvPort;

                    _page.AlrmNtfrSvcDiagPort = ret.AlrmNtfrSvcDiagPort;
                    _page.WebViewerSvcPort = ret.WebViewerSvcPort;

                    // Steps is cleared and refilled in chain order with one row per service, so
                    // repeated checks do not accumulate rows.
                    _page.Steps.Clear();
                    // This first row reads the backing field directly, which holds the same value
                    // as IsSoapSrvPrepared.
                    _page.Steps.Add(new StepInfo()
                    {
                        Task = _page.SoapSrvTask,
                        Result = _page.SoapSrvText,
                        SuccDone = _page.isSoapSrvPrepared
                    });
                    _page.Steps.Add(new StepInfo()
                    {
                        Task = _page.DatalinkSvcTask,
                        Result = _page.DatalinkSvcText,
                        SuccDone = _page.IsDatalinkSvcPrepared
                    });
                    _page.Steps.Add(new StepInfo()
                    {
                        Task = _page.AlrmNtfrTask,
                        Result = _page.AlrmNtfrSvcText,
                        SuccDone = _page.IsAlrmNtfrSvcPrepared
                    });
                    _page.Steps.Add(new StepInfo()
                    {
                        Task = _page.WebViewerTask,
                        Result = _page.WebViewerSvcText,
                        SuccDone = _page.IsWebViewerSvcPrepared
                    });
                }
            }
        }

        /// <summary>
        /// Each configure worker's Execute only hands the main window's Parameters to the matching
        /// installer method; it sets no page flag itself.
        /// </summary>
        public class ConfigureSoapSvcWorker : BaseWorker
        {
            public override void Execute(PageVMBase page)
            {
                var _page = (ConfigureServicesPageVM)page;

                _page.installer.ConfigureSoap(_page.mainWindowVM.Parameters);
            }
        }

        public class ConfigureAlarmNtfrSvcWorker : BaseWorker
        {
            public override void Execute(PageVMBase page)
            {
                var _page = (ConfigureServicesPageVM)page;

                _page.installer.ConfigureAlarmNotifier(_page.mainWindowVM.Parameters);
            }
        }

        public class ConfigureDatalinkSvcWorker : BaseWorker
        {
            public override void Execute(PageVMBase page)
            {
                var _page = (ConfigureServicesPageVM)page;

                _page.installer.ConfigureDatalink(_page.mainWindowVM.Parameters);
            }
        }

        /// <summary>
        /// This follows the same pattern for WebViewer, the last service in the chain.
        /// </summary>
        public class ConfigureWebViewerSvcWorker : BaseWorker
        {
            public override void Execute(PageVMBase page)
            {
                var _page = (ConfigureServicesPageVM)page;

                _page.installer.ConfigureWebViewer(_page.mainWindowVM.Parameters);
            }
        }
    }
}
