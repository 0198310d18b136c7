/*
 * Drives the wizard page that creates or upgrades the database and then creates its three accounts
 * (reader, reader_extra, writer), each shown as one row in Steps. All database work runs in nested
 * worker classes handed to RunOperationAsync. Each worker casts the page back to this type and
 * uses the page's shared installer, inspector and accounts objects. In this class only
 * RecheckWorker writes the status flags and texts, and CreateUserWorker runs it after every
 * password entry and account creation. The database step must be done before any account can be
 * created, and moving on requires all four flags to be true.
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
    public class CreateUpgradeDbPageVM : WizardPageVM
    {
        /// <summary>
        /// Database step state. This field and the matching flag and text fields below are
        /// overwritten by RecheckWorker, while the Task strings stay fixed and label the Steps
        /// rows.
        /// </summary>
        private bool isDbCreatedUpgraded = false;
        private string dbCreatedUpgradedTask = LocalStr.CreateUpgradeDatabase;
        private string dbCreatedUpgradedText;
        private bool dbExistsButProblemAndCanNotContinueWizard = false;
        private bool dbIsOfOldDbApiVersion = false;

        private bool isReaderCreated = false;
        private string readerTask = LocalStr.Createreadonlyreaderaccount;
        private string readerText;
        /// <summary>
        /// Null until the password dialog or the write-back in RecheckWorker sets it.
        /// CreateUserWorker tests the WasSet flag, not whether this is null.
        /// </summary>
        private string readerPwd = null;
        private bool readerPwdWasSet = false;

        private bool isReaderExtraCreated = false;
        private string readerExtraTask = LocalStr.Createreadrestrictedwritereaderextraaccount;
        private string readerExtraText;
        private string readerExtraPwd = null;
        private bool readerExtraPwdWasSet = false;

        private bool isWriterCreated = false;
        private string writerTask = LocalStr.Createreadwritewriteraccount;
        private string writerText;
        private string writerPwd = null;
        private bool writerPwdWasSet = false;

        /// <summary>
        /// Shared by the nested workers through the page instance; the page holds one of each for
        /// its whole lifetime.
        /// </summary>
        private readonly DatabaseInstaller installer = new DatabaseInstaller();
        private readonly DatabaseInspector inspector = new DatabaseInspector();
        private readonly DatabaseAccounts accounts = new DatabaseAccounts();


        /// <summary>
        /// Binds a new view to this instance and builds the commands, so the command properties are
        /// ready once construction ends.
        /// </summary>
        public CreateUpgradeDbPageVM(MainWindowVM mainWindowVM) : base(mainWindowVM)
        {
            View = new CreateDbPageView();
            View.DataContext = this;
            InitCmds();
        }

        public override string PageTitle { get { return LocalStr.CreateUpgradeDb; } }

        /// <summary>
        /// Copies the page's passwords and status into plain objects, lets the inspector update
        /// them, and copies them back, so the inspector never works on the view model directly.
        /// </summary>
        public class RecheckWorker : BaseWorker
        {
            public override void Execute(PageVMBase page)
            {
                var vm = (CreateUpgradeDbPageVM)page;
                {
                    var creds = new DatabaseCredentials {
                        ReaderPwd = vm.ReaderPwd,
                        ReaderExtraPwd = vm.ReaderExtraPwd,
                        WriterPwd = vm.WriterPwd,
                        ReaderPwdWasSet = vm.ReaderPwdWasSet,
                        ReaderExtraPwdWasSet = vm.ReaderExtraPwdWasSet,
                        WriterPwdWasSet = vm.WriterPwdWasSet };

                    var result = new DatabaseCheckResult {
                        DbExistsButProblemAndCanNotContinueWizard = vm.DbExistsButProblemAndCanNotContinueWizard,
                        DbIsOfOldDbApiVersion = vm.DbIsOfOldDbApiVersion,
                        IsDbCreatedUpgraded = vm.IsDbCreatedUpgraded,
                        IsReaderCreated = vm.IsReaderCreated,
                        IsReaderExtraCreated = vm.IsReaderExtraCreated,
                        IsWriterCreated = vm.IsWriterCreated,
                        DbCreatedUpgradedText = vm.DbCreatedUpgradedText,
                        ReaderText = vm.ReaderText,
                        ReaderExtraText = vm.ReaderExtraText,
                        WriterText = vm.WriterText };

                    try
                    {
                        // Check receives the current values and may change any of them. Fields it
                        // leaves alone keep the page's prior values, because both objects were
                        // seeded from the page.
                        vm.inspector.Check(vm.mainWindowVM.Parameters, vm.mainWindowVM.InitPars, creds, result);
                    }
                    finally
                    {
                        // Runs in finally so passwords and partial results are written back even
                        // when Check throws; the exception still propagates after the write-back.
                        vm.ReaderPwd = creds.ReaderPwd;
                        vm.ReaderExtraPwd = creds.ReaderExtraPwd;
                        vm.WriterPwd = creds.WriterPwd;
                        vm.ReaderPwdWasSet = creds.ReaderPwdWasSet;
                        vm.ReaderExtraPwdWasSet = creds.ReaderExtraPwdWasSet;
                        vm.WriterPwdWasSet = creds.WriterPwdWasSet;

                        vm.DbExistsButProblemAndCanNotContinueWizard = result.DbExistsButProblemAndCanNotContinueWizard;
                        vm.DbIsOfOldDbApiVersion = result.DbIsOfOldDbApiVersion;
                        vm.IsDbCreatedUpgraded = result.IsDbCreatedUpgraded;
                        vm.IsReaderCreated = result.IsReaderCreated;
                        vm.IsReaderExtraCreated = result.IsReaderExtraCreated;
                        vm.IsWriterCreated = result.IsWriterCreated;
                        vm.DbCreatedUpgradedText = result.DbCreatedUpgradedText;
                        vm.ReaderText = result.ReaderText;
                        vm.ReaderExtraText = result.ReaderExtraText;
                        vm.WriterText = result.WriterText;

                        // Steps is rebuilt from scratch in the fixed order database, reader,
                        // reader_extra, writer, so after each recheck it holds four rows that
                        // match the current flags.
                        vm.Steps.Clear();
                        vm.Steps.Add(new StepInfo { Task = vm.DbCreatedUpgradeTask, Result = vm.DbCreatedUpgradedText, SuccDone = vm.IsDbCreatedUpgraded });
                        vm.Steps.Add(new StepInfo { Task = vm.ReaderTask, Result = vm.ReaderText, SuccDone = vm.IsReaderCreated });
                        vm.Steps.Add(new StepInfo { Task = vm.ReaderExtraTask, Result = vm.ReaderExtraText, SuccDone = vm.IsReaderExtraCreated });
                        vm.Steps.Add(new StepInfo { Task = vm.WriterTask, Result = vm.WriterText, SuccDone = vm.IsWriterCreated });
                    }
                }
            }
        }
        /// <summary>
        /// Creates or upgrades the database with the main window's parameters. It sets none of the
        /// page's flags, which in this class change only through RecheckWorker.
        /// </summary>
        public class CreateDbWorker : BaseWorker
        {
            public override void Execute(PageVMBase page)
            {
                var vm = (CreateUpgradeDbPageVM)page;
                {
                    vm.installer.CreateOrUpgrade(vm.mainWindowVM.Parameters, new DatabaseInstallationInteraction(vm.mainWindowVM));
                }
            }
        }
        /// <summary>
        /// Brings one account to the created state through a small state machine; the constructor
        /// argument picks which account.
        /// </summary>
        public class CreateUserWorker : BaseWorker
        {
            DatabaseAccountType user;
            public CreateUserWorker(DatabaseAccountType user)
            {
                this.user = user;
            }
            private enum StateEnum { Start, UserFnd, EnterPwd, Create, End }
            public override void Execute(PageVMBase page)
            {
                var vm = (CreateUpgradeDbPageVM)page;
                {
                    string userName = null;
                    Func<bool> getPwdWasSet = null;
                    Action<bool> setPwdWasSet = null;
                    Action setPwd = null;
                    Func<bool> isUserCreated = null;
                    Func<string> getPwd = null;
                    // Binds the delegates to the chosen account's properties, so the state loop
                    // below works unchanged for all three accounts. Any other enum value throws
                    // before the loop starts.
                    switch (user)
                    {
                        case DatabaseAccountType.Reader:
                            userName = "reader";
                            getPwdWasSet = () => vm.ReaderPwdWasSet;
                            setPwdWasSet = x => { vm.ReaderPwdWasSet = x; };
                            setPwd = vm.SetReaderPwd;
                            isUserCreated = () => vm.IsReaderCreated;
                            getPwd = () => vm.ReaderPwd;
                            break;
                        case DatabaseAccountType.ReaderExtra:
                            userName = "reader_extra";
                            getPwdWasSet = () => vm.ReaderExtraPwdWasSet;
                            setPwdWasSet = x => { vm.ReaderExtraPwdWasSet = x; };
                            setPwd = vm.SetReaderExtraPwd;
                            isUserCreated = () => vm.IsReaderExtraCreated;
                            getPwd = () => vm.ReaderExtraPwd;
                            break;
                        case DatabaseAccountType.Writer:
                            userName = "writer";
                            getPwdWasSet = () => vm.WriterPwdWasSet;
                            setPwdWasSet = x => { vm.WriterPwdWasSet = x; };
                            setPwd = vm.SetWriterPwd;
                            isUserCreated = () => vm.IsWriterCreated;
                            getPwd = () => vm.WriterPwd;
                            break;
                        default: throw new InvalidOperationException("CreateUserWorker.Execute(): Unknown DatabaseAccountType");
                    }
                    // Each case sets the next state and breaks out of the switch only, so the
                    // while loop continues until End returns. Example with the reader account
                    // already in the database and no password yet: Start goes to EnterPwd, the
                    // dialog stores the password and a recheck runs, Start then finds the account
                    // exists and IsReaderCreated true, and End returns.
                    StateEnum state = StateEnum.Start;
                    while (true)
                    {
                        switch (state)
                        {
                            case StateEnum.Start:
                                // Without an entered password, the worker asks for one before it
                                // looks at the accounts.
                                if (!getPwdWasSet())
                                {
                                    state = StateEnum.EnterPwd;
                                    break;
                                }
                                else
                                {
                                    // Existence is checked with the sa connection parameters. An
                                    // account that exists but that the last recheck did not mark
                                    // as created leads to the question in UserFnd, while a missing
                                    // account goes straight to Create.
                                    if (vm.accounts.Exists(vm.mainWindowVM.Parameters.ConnParsSa, user))
                                    {
                                        if (isUserCreated())
                                        {
                                            state = StateEnum.End;
                                            break;
                                        }
                                        else
                                        {
                                            state = StateEnum.UserFnd;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        state = StateEnum.Create;
                                        break;
                                    }
                                }
                            // Yes clears the WasSet flag and loops back through EnterPwd, so the
                            // user can retry until the recheck accepts the account. No goes to
                            // Create with whatever password is currently stored.
                            case StateEnum.UserFnd:
                                if (vm.mainWindowVM.ShowDialog(DlgTypeEnum.Question,
                                    string.Format(LocalStr.FMT_AccountX1AlreadyExistsInTheDatabaseButEntered, userName),
                                    LocalStr.DoYouWantToTryToEnterItsPwdAgain,
                                    LocalStr.IfYouChooseNoNewPwdWillBeGenerated) == DlgReturnEnum.Yes)
                                {
                                    setPwdWasSet(false);
                                    state = StateEnum.EnterPwd;
                                    break;
                                }
                                else
                                {
                                    state = StateEnum.Create;
                                    break;
                                }
                            // Cancelling the dialog leaves the WasSet flag false, which ends the
                            // worker with an exception naming the account. After a successful
                            // entry the recheck refreshes the created flag before Start reads it
                            // again.
                            case StateEnum.EnterPwd:
                                setPwd();

                                if (!getPwdWasSet())
                                    throw new Exception(string.Format(LocalStr.FMT_PasswordforaccountX1wasnotentered, userName));

                                new RecheckWorker().Execute(vm);
                                state = StateEnum.Start;
                                break;
                            // Creation uses the sa parameters without a database, then a recheck
                            // updates the flags. The worker ends here whether or not that recheck
                            // marks the account as created.
                            case StateEnum.Create:
                                vm.accounts.Create(vm.mainWindowVM.Parameters.ConnParsSaNoDb, user, getPwd());

                                new RecheckWorker().Execute(vm);
                                state = StateEnum.End;
                                break;
                            case StateEnum.End:
                                return;
                            default:
                                throw new InvalidOperationException("CreateUserWorker.Execute: unknown StateEnum");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Entering the page only re-inspects the database; nothing is created until a command or
        /// RunAutoAsync runs a creating worker.
        /// </summary>
        public override async Task OnEnterAsync()
        {
            await RunOperationAsync(new RecheckWorker(), false);
        }

        /// <summary>
        /// The wizard may advance only when the database step and all three accounts are marked
        /// done.
        /// </summary>
        public override bool CanMoveNext { get { return IsDbCreatedUpgraded && IsReaderCreated && IsReaderExtraCreated && IsWriterCreated; } }

        /// <summary>
        /// The Can* properties and CanMoveNext are computed and have no backing field, so each flag
        /// setter calls this to tell bindings they may have changed.
        /// </summary>
        public void UpdateDependedProperties()
        {
            OnPropertyChanged(nameof(CanCreateUpgradeDb));
            OnPropertyChanged(nameof(CanCreateReader));
            OnPropertyChanged(nameof(CanCreateReaderExtra));
            OnPropertyChanged(nameof(CanCreateWriter));
            OnPropertyChanged(nameof(CanMoveNext));
        }

        public bool IsDbCreatedUpgraded
        {
            get => isDbCreatedUpgraded;
            set
            {
                isDbCreatedUpgraded = value;
                OnPropertyChanged(nameof(IsDbCreatedUpgraded));
                UpdateDependedProperties();
            }
        }

        public string DbCreatedUpgradeTask => dbCreatedUpgradedTask;

        public string DbCreatedUpgradedText
        {
            get => dbCreatedUpgradedText;
            set { dbCreatedUpgradedText = value; OnPropertyChanged(nameof(DbCreatedUpgradedText)); }
        }

        /// <summary>
        /// False once the database is done, or when the inspector reports a problem that blocks the
        /// wizard, so the create command is disabled in both cases.
        /// </summary>
        public bool CanCreateUpgradeDb { get { return !IsDbCreatedUpgraded && !DbExistsButProblemAndCanNotContinueWizard; } }

        public bool DbExistsButProblemAndCanNotContinueWizard
        {
            get => dbExistsButProblemAndCanNotContinueWizard;
            set
            {
                dbExistsButProblemAndCanNotContinueWizard = value;
                OnPropertyChanged(nameof(DbExistsButProblemAndCanNotContinueWizard));
                UpdateDependedProperties();
            }
        }

        public bool DbIsOfOldDbApiVersion
        {
            get => dbIsOfOldDbApiVersion;
            set
            {
                dbIsOfOldDbApiVersion = value;
                OnPropertyChanged(nameof(DbIsOfOldDbApiVersion));
                UpdateDependedProperties();
            }
        }

        public bool IsReaderCreated
        {
            get => isReaderCreated;
            set
            {
                isReaderCreated = value;
                OnPropertyChanged(nameof(IsReaderCreated));
                UpdateDependedProperties();
            }
        }

        public string ReaderTask => readerTask;

        public string ReaderText
        {
            get => readerText;
            set { readerText = value; OnPropertyChanged(nameof(ReaderText)); }
        }

        /// <summary>
        /// An account can be created only after the database step is done; the same rule holds for
        /// reader_extra and writer.
        /// </summary>
        public bool CanCreateReader { get { return IsDbCreatedUpgraded && !IsReaderCreated; } }

        /// <summary>
        /// Plain storage with no change notification. CreateUserWorker, RecheckWorker and
        /// SetReaderPwd read and write it.
        /// </summary>
        public string ReaderPwd
        {
            get { return readerPwd; }
            set { readerPwd = value; }
        }

        public bool ReaderPwdWasSet
        {
            get { return readerPwdWasSet; }
            set { readerPwdWasSet = value; }
        }

        public bool IsReaderExtraCreated
        {
            get => isReaderExtraCreated;
            set
            {
                isReaderExtraCreated = value;
                OnPropertyChanged(nameof(IsReaderExtraCreated));
                UpdateDependedProperties();
            }
        }

        public string ReaderExtraTask => readerExtraTask;

        public string ReaderExtraText
        {
            get => readerExtraText;
            set { readerExtraText = value; OnPropertyChanged(nameof(ReaderExtraText)); }
        }

        public bool CanCreateReaderExtra { get { return IsDbCreatedUpgraded && !IsReaderExtraCreated; } }

        public string ReaderExtraPwd
        {
            get { return readerExtraPwd; }
            set { readerExtraPwd = value; }
        }

        public bool ReaderExtraPwdWasSet
        {
            get { return readerExtraPwdWasSet; }
            set { readerExtraPwdWasSet = value; }
        }

        public bool IsWriterCreated
        {
            get => isWriterCreated;
            set
            {
                isWriterCreated = value;
                OnPropertyChanged(nameof(IsWriterCreated));
                UpdateDependedProperties();
            }
        }

        public string WriterTask => writerTask;

        public string WriterText
        {
            get => writerText;
            set { writerText = value; OnPropertyChanged(nameof(WriterText)); }
        }

        public bool CanCreateWriter { get { return IsDbCreatedUpgraded && !IsWriterCreated; } }

        public string WriterPwd
        {
            get { return writerPwd; }
            set { writerPwd = value; }
        }

        public bool WriterPwdWasSet
        {
            get { return writerPwdWasSet; }
            set { writerPwdWasSet = value; }
        }

        public RelayCommand CreateUpgradeDbCmd { get; private set; }
        public RelayCommand CreateReaderCmd { get; private set; }
        public RelayCommand CreateReaderExtraCmd { get; private set; }
        public RelayCommand CreateWriterCmd { get; private set; }
        public RelayCommand RefreshCmd { get; private set; }

        /// <summary>
        /// Each command's can-execute test also requires that the main window is not busy, so these
        /// commands are disabled while it reports busy.
        /// </summary>
        private void InitCmds()
        {
            // Refresh repeats the recheck that runs on page entry.
            RefreshCmd = new RelayCommand(
                async o => await OnEnterAsync(),
                o => !mainWindowVM.IsBusy);

            CreateUpgradeDbCmd = new RelayCommand(
                async o => await RunOperationAsync(new CreateDbWorker(), true),
                o => !mainWindowVM.IsBusy && CanCreateUpgradeDb);

            CreateReaderCmd = new RelayCommand(
                async o => await RunOperationAsync(new CreateUserWorker(DatabaseAccountType.Reader), true),
                o => !mainWindowVM.IsBusy && CanCreateReader);

            CreateReaderExtraCmd = new RelayCommand(
                async o => await RunOperationAsync(new CreateUserWorker(DatabaseAccountType.ReaderExtra), true),
                o => !mainWindowVM.IsBusy && CanCreateReaderExtra);

            CreateWriterCmd = new RelayCommand(
                async o => await RunOperationAsync(new CreateUserWorker(DatabaseAccountType.Writer), true),
                o => !mainWindowVM.IsBusy && CanCreateWriter);
        }

        /// <summary>
        /// Opens the password dialog prefilled with the current reader password. OK stores the new
        /// value and sets the flag. Cancel clears the flag but keeps the old value, and
        /// CreateUserWorker treats that as no password entered.
        /// </summary>
        private void SetReaderPwd()
        {
            if (mainWindowVM.ShowPasswordDialog(ReaderPwd, "reader", LocalStr.Readonly, out var password))
            {
                ReaderPwd = password;
                ReaderPwdWasSet = true;
            }
            else ReaderPwdWasSet = false;
        }

        private void SetReaderExtraPwd()
        {
            if (mainWindowVM.ShowPasswordDialog(ReaderExtraPwd, "reader_extra", LocalStr.Readrestrictedwrite, out var password))
            {
                ReaderExtraPwd = password;
                ReaderExtraPwdWasSet = true;
            }
            else ReaderExtraPwdWasSet = false;
        }

        private void SetWriterPwd()
        {
            if (mainWindowVM.ShowPasswordDialog(WriterPwd, "writer", LocalStr.Readwrite, out var password))
            {
                WriterPwd = password;
                WriterPwdWasSet = true;
            }
            else WriterPwdWasSet = false;
        }

        /// <summary>
        /// Unattended run: recheck, then create the database if allowed, then reader, reader_extra
        /// and writer in that order, stopping at the first step not marked done afterwards. Steps
        /// that are already done are skipped because their Can* property is false.
        /// </summary>
        public override async Task RunAutoAsync()
        {
            await OnEnterAsync();
            if (CanCreateUpgradeDb)
                await RunOperationAsync(new CreateDbWorker(), true);
            if (!IsDbCreatedUpgraded)
                return;
            if (CanCreateReader)
                await RunOperationAsync(new CreateUserWorker(DatabaseAccountType.Reader), true);
            if (!IsReaderCreated)
                return;
            if (CanCreateReaderExtra)
                await RunOperationAsync(new CreateUserWorker(DatabaseAccountType.ReaderExtra), true);
            if (!IsReaderExtraCreated)
                return;
            if (CanCreateWriter)
                await RunOperationAsync(new CreateUserWorker(DatabaseAccountType.Writer), true);
        }
    }
}
