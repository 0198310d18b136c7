/*
 * Checks whether the Windows Firewall rules needed by the installation are present, and adds them
 * on request. Both actions run as workers through RunOperationAsync on a background thread.
 * CheckerWorker asks FirewallRuleInstaller, then updates the status flags, the overall success
 * flag and the single Steps entry. AddRulesWorker only calls Configure and relies on the refresh
 * option to rerun the check. CanMoveNext and CanConfigureFirewall are both derived from
 * IsFirewallConfigured. RunAutoAsync checks first and adds rules only when they are missing.
 */
using Melvitia.Setup.Common.MVVM;
using Melvitia.Setup.Installation;
using Melvitia.Setup.Views.Pages;
using System.Threading.Tasks;

namespace Melvitia.Setup.VM.Pages
{
    class FirewallRulesPageVM : WizardPageVM
    {
        private bool isFirewallConfigured;
        /// <summary>
        /// The task label is read once from LocalStr when the page is created, and no setter
        /// changes it.
        /// </summary>
        private string firewallConfiguredTask = LocalStr.AddrulestoWindowsFirewall;
        private string firewallConfiguredText;
        private readonly FirewallRuleInstaller firewallInstaller = new FirewallRuleInstaller();

        public FirewallRulesPageVM(MainWindowVM mainWindowVM) : base(mainWindowVM)
        {
            View = new FirewallRulesPageView();
            View.DataContext = this;
            InitCmds();
        }

        public class CheckerWorker : BaseWorker
        {
            public override void Execute(PageVMBase page)
            {
                FirewallRulesPageVM p = (FirewallRulesPageVM)page;
                try
                {
                    // Everything is reset to the failed state first. If IsConfigured throws or
                    // returns false, the page then reports "not configured" and SuccCompleted
                    // stays false.
                    p.mainWindowVM.Parameters.SuccCompleted = false;
                    p.IsFirewallConfigured = false;
                    p.FirewallConfiguredText = LocalStr.Notconfigured;
                    if (!p.firewallInstaller.IsConfigured(p.mainWindowVM.Parameters)) return;

                    p.IsFirewallConfigured = true;
                    p.FirewallConfiguredText = LocalStr.Configured;
                    // CanMoveNext equals IsFirewallConfigured, which was just set to true, so a
                    // positive check marks the installation as succeeded.
                    if(p.CanMoveNext) p.mainWindowVM.Parameters.SuccCompleted = true;
                }
                finally
                {
                    // The finally block rebuilds Steps as exactly one entry after every check,
                    // including failed ones. The page result recorded on Next therefore reflects
                    // the latest check.
                    p.Steps.Clear();
                    p.Steps.Add(new StepInfo()
                    {
                        Task = p.FirewallConfiguredTask,
                        Result = p.FirewallConfiguredText,
                        SuccDone = p.IsFirewallConfigured
                    });
                }
            }
        }

        public class AddRulesWorker : BaseWorker
        {
            public override void Execute(PageVMBase page)
            {
                FirewallRulesPageVM p = (FirewallRulesPageVM)page;
                // This worker updates no status itself. The status changes only through the
                // refresh check that RunOperationAsync runs afterwards.
                p.firewallInstaller.Configure(p.mainWindowVM.Parameters);
            }
        }

        public override string PageTitle
        {
            get { return LocalStr.AddrulestoallowrequiredportsonWindowsFirewall; }
        }

        public override bool CanMoveNext
        {
            get
            {
                return IsFirewallConfigured;
            }
        }

        public override async Task OnEnterAsync()
        {
            await RunOperationAsync(new CheckerWorker());
        }

        public void UpdateDependedProperties()
        {
            // CanConfigureFirewall is computed from IsFirewallConfigured, so its change is raised
            // whenever that flag is set.
            OnPropertyChanged("CanConfigureFirewall");
        }

        public bool IsFirewallConfigured
        {
            get { return isFirewallConfigured; }
            set
            {
                isFirewallConfigured = value;
                OnPropertyChanged("IsFirewallConfigured");
                UpdateDependedProperties();
            }
        }

        public string FirewallConfiguredTask
        {
            get { return firewallConfiguredTask; }
        }

        public string FirewallConfiguredText
        {
            get { return firewallConfiguredText; }
            set
            {
                firewallConfiguredText = value;
                OnPropertyChanged("FirewallConfiguredText");
            }
        }

        public bool CanConfigureFirewall
        {
            get { return !IsFirewallConfigured; }
        }

        public RelayCommand ConfigureFirewallCmd { get; private set; }
        public RelayCommand RefreshCmd { get; private set; }

        public void InitCmds()
        {
            RefreshCmd = new RelayCommand(async o =>
            {
                // Rerunning OnEnterAsync repeats the check and rebuilds Steps.
                await OnEnterAsync();
            }, (o) =>
            {
                return !mainWindowVM.IsBusy;
            });

            ConfigureFirewallCmd = new RelayCommand(async o =>
            {
                // With refresh true, the check runs again after Configure, also when Configure
                // threw and its error was shown. In automatic mode the exception is rethrown, so
                // the check is skipped.
                await RunOperationAsync(new AddRulesWorker(), refresh: true);
            }, (o) =>
            {
                return !mainWindowVM.IsBusy && CanConfigureFirewall;
            });
        }

        public override async Task RunAutoAsync()
        {
            await OnEnterAsync();
            // A positive check makes CanConfigureFirewall false, so rules are added only when they
            // are missing.
            if (CanConfigureFirewall)
                await RunOperationAsync(new AddRulesWorker(), refresh: true);
        }
    }
}
