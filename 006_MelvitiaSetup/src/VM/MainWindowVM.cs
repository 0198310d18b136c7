/*
 * Acts as the view model of the installer's main window. It switches between a welcome page, a
 * manual page and an eight-page wizard, and can run the wizard's pages automatically. Navigation
 * state lives in PageInfos, CurrentPageInfo and CurrentPageVM. PageInfos and CurrentPageInfo are
 * null outside the wizard, which is how MoveNextAsync tells the modes apart. Shared install data
 * sits in InitPars and Parameters, which are cleared whenever the welcome page is set or a wizard
 * starts. A busy counter disables every command during an automatic run, and dialogs are shown one
 * at a time as an in-window overlay through the Dialog property.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Melvitia.Setup.Common;
using Melvitia.Setup.Common.MVVM;
using Melvitia.Setup.Rebranding;
using Melvitia.Setup.VM.Dialogs;
using Melvitia.Setup.VM.Pages;
using Melvitia.Setup.Views.Dialogs;

namespace Melvitia.Setup.VM
{
    public class MainWindowVM : ViewModelBase
    {
        public MainWindowVM(Window window)
        {
            Window = window;
            // Both parameter objects must exist before SetWelcomePage, because it calls
            // ResetInstallation, which clears them and would fail on null.
            InitPars = new InitialParameters();  //Reset
            Parameters = new Parameters();

            SetWelcomePage();
            // Commands are created after the first page is set, so their CanExecute checks can
            // read CurrentPageVM right away.
            InitCommands();
        }


        public  Window Window
        {
            get;
            private set;
        }

        #region UI. Commands
        public RelayCommand MoveBackCmd { get; private set; }
        public RelayCommand MoveNextCmd { get; private set; }
        public RelayCommand StartCmd { get; private set; }
        public RelayCommand QuitCmd { get; private set; }
        public RelayCommand InterruptCmd { get; private set; }

        /// <summary>
        /// Each of the five commands has a CanExecute that includes !IsBusy, so all of them are
        /// disabled while the busy counter is above zero. IncBusyCounter and DecBusyCounter ask WPF
        /// to re-query these checks.
        /// </summary>
        private void InitCommands()
        {
            MoveBackCmd = new RelayCommand(
                o =>
                    {
                        MoveBack();
                    },
                o => !IsBusy);
            MoveNextCmd = new RelayCommand(
                async o => await MoveNextAsync(),
                o => CurrentPageVM.CanMoveNext && !IsBusy);
            StartCmd = new RelayCommand(
                async o => await StartAsync(isFullAuto: false),
                o => currentPageVM.CanMoveNext && !IsBusy);
            // InterruptAsync throws unless the current page is a WizardPageVM.
            InterruptCmd = new RelayCommand(
                async o => await InterruptAsync(LocalStr.InterruptedByUser),
                o => !IsBusy);

            // On the finish page, Quit first opens the report's folder. The window is only closed
            // after MainWindow.IsClosingAllowed is set.
            QuitCmd = new RelayCommand(
                o =>
                {
                    // Open the folder containing the report
                    if (CurrentPageVM is FinishPageVM)
                        (CurrentPageVM as FinishPageVM).OpenReportContainingFolder();

                    // Closing must be explicitly allowed.
                    (Window as MainWindow).IsClosingAllowed = true;
                    Window.Close();
                },
                o => !IsBusy
                );
        }
        #endregion


        #region Auxiliary Functions
        /// <summary>
        /// Chooses the next page from the current mode. On the welcome page, Manual leads to
        /// ManualPageVM, and both auto choices build the wizard. FullAuto then starts the automatic
        /// run straight away, and the other auto choice stays on the password page. Inside the
        /// wizard, the current page is left, the user confirms when leaving the password page, and
        /// the next page is entered. On the manual page, CurrentPageInfo is null, so nothing
        /// happens.
        /// </summary>
        private async Task MoveNextAsync()
        {
            if (CurrentPageVM is WelcomePageVM)
            {
                WelcomePageVM vm = CurrentPageVM as WelcomePageVM;
                if (vm.WhatToDo == WelcomePageVM.WhatToDoEnum.FullAuto)
                {
                    // FullAuto asks for confirmation here, before the wizard is built. StartAsync
                    // is then called with isFullAuto true so it does not ask a second time.
                    if (await ShowDialogAsync(DlgTypeEnum.Question, LocalStr.FromThisMomentPreparationWizardStartsDoYouWantToContinue, "") != DlgReturnEnum.Yes)
                        return;
                }

                if (vm.WhatToDo == WelcomePageVM.WhatToDoEnum.Manual)
                {
                    CurrentPageVM = new ManualPageVM(this);
                }
                else if (vm.WhatToDo == WelcomePageVM.WhatToDoEnum.FullAuto || vm.WhatToDo == WelcomePageVM.WhatToDoEnum.AutoWithEnteringPwds)
                {
                    // Else: leave the WelcomePage
                    if (!vm.OnMoveNext(success: false))
                        return;

                    // Prepare for InstallWizard
                    InitializeWizard();


                    // Go to the first wizard page
                    if (vm.WhatToDo == WelcomePageVM.WhatToDoEnum.FullAuto)
                    {
                        (CurrentPageVM as InitWizardPageVM).InitWizType = InitWizardPageVM.InitWizTypeEnum.GenPwdsAutomatically;
                        // StartAsync requires the first wizard page to be current, which
                        // InitializeWizard has just ensured.
                        await StartAsync(isFullAuto: true);
                    }
                    else
                    {
                        (CurrentPageVM as InitWizardPageVM).InitWizType = InitWizardPageVM.InitWizTypeEnum.EnterPasswords;
                    }
                }
                else
                    throw new NotImplementedException("Unknown WhatToDoEnum");
            }
            else if (CurrentPageInfo != null)  // Wizzard shall be in progress
            {
                // If the page refuses to be left, navigation stops and the page stays current.
                if (!TryLeaveCurrentPage(success: true))
                    return;


                // Ask user whether to continue if he/she was in InitWizardPageVM
                if (
                    CurrentPageVM is InitWizardPageVM
                    &&
                    await ShowDialogAsync(DlgTypeEnum.Question, LocalStr.FromThisMomentPreparationWizardStartsDoYouWantToContinue, "") != DlgReturnEnum.Yes
                    )
                {
                    return;
                }

                // Else: Leave the InitWizard


                MoveNextFromWizard();

                // The new page's OnEnterAsync runs only after it has become CurrentPageVM.
                await CurrentPageVM.OnEnterAsync();
            }
        }

        /// <summary>
        /// OnMoveNext is called first for its side effects. CanMoveNext is read only when
        /// OnMoveNext returns true, and it is read afterwards, so it reflects the state left by
        /// OnMoveNext.
        /// </summary>
        private bool TryLeaveCurrentPage(bool success)
        {
            return CurrentPageVM.OnMoveNext(success) && CurrentPageVM.CanMoveNext;
        }




        #region Install wizzard
        /// <summary>
        /// Clears all install data, then builds a fresh list of eight pages. Index 0 is the
        /// password page and index 7 is the final summary page. Page view models are not built
        /// here: each PageInfo holds a factory that SetWizardPage calls, so every visit creates a
        /// new view model.
        /// </summary>
        private void InitializeWizard()  // Called in MoveNext() when in welcome page
        {
            ResetInstallation();

            PageInfos = new List<PageInfo>
            {
                new PageInfo(LocalStr.Passwords, (MainWindowVM window) => new InitWizardPageVM(window)),
                new PageInfo(LocalStr.Prerequisities, (MainWindowVM window) => new PrerequisitiesVM(window)),
                new PageInfo(LocalStr.InstallSQLServer, (MainWindowVM window) => new InstallSqlSrvPageVM(window)),
                new PageInfo(LocalStr.CreateUpgradeDatabase, (MainWindowVM window) => new CreateUpgradeDbPageVM(window)),
                new PageInfo(LocalStr.InstallDBManagerDBViewer, (MainWindowVM window) => new InstallManagerViewerPageVM(window)),
                new PageInfo(LocalStr.ConfigureServices, (MainWindowVM window) => new ConfigureServicesPageVM(window)),
                new PageInfo(LocalStr.FirewallRules, (MainWindowVM window) => new FirewallRulesPageVM(window)),
                new PageInfo(LocalStr.Final, (MainWindowVM window) => new FinishPageVM(window)),
            };

            SetWizardPage(0); // The first wizzard page is InitWizardPage
        }

        /// <summary>
        /// CurrentPageInfo is set before CurrentPageVM, so any handler reacting to the
        /// CurrentPageVM change already sees the matching page info.
        /// </summary>
        private void SetWizardPage(int index)
        {
            if (PageInfos == null || index < 0 || index >= PageInfos.Count)
                throw new ArgumentOutOfRangeException(nameof(index), "Wizard page index is outside the available range.");

            PageInfo pageInfo = PageInfos[index];
            PageVMBase pageVM = pageInfo.CreateViewModel(this);

            CurrentPageInfo = pageInfo;
            CurrentPageVM = pageVM;
        }

        // Called in MoveNext() when current page of the wizard is completed successfully
        private void MoveNextFromWizard()
        {
            // IndexOf compares by reference, because PageInfo does not override Equals.
            // CurrentPageInfo must therefore be an entry of the current list. With 8 pages, being
            // on index 7 (the final page) throws, and index 2 moves to index 3.
            int currentIndex = PageInfos == null ? -1 : PageInfos.IndexOf(CurrentPageInfo);
            if (currentIndex < 0 || currentIndex >= PageInfos.Count - 1)
                throw new InvalidOperationException("The current wizard page has no next page.");

            SetWizardPage(currentIndex + 1);
        }
        #endregion


        /// <summary>
        /// Back is only possible from the password page or the manual page. On any other page, the
        /// command does nothing.
        /// </summary>
        private void MoveBack()
        {
            if (CurrentPageVM is InitWizardPageVM || currentPageVM is ManualPageVM)
                SetWelcomePage(); // Go to standard (welcome) page
        }

        #endregion




        #region Start and Auto
        /// <summary>
        /// Precondition: the wizard exists and its first page (the password page) is current. The
        /// method leaves that page, asks for confirmation unless in full-auto mode, and advances to
        /// the prerequisites page. It then runs the remaining pages automatically while the counter
        /// marks the window busy.
        /// </summary>
        private async Task StartAsync(bool isFullAuto)
        {
            if (PageInfos == null || PageInfos.Count == 0 || PageInfos[0] != CurrentPageInfo || !(CurrentPageVM is InitWizardPageVM))
                throw new InvalidOperationException($"{nameof(MainWindowVM)}.{nameof(StartAsync)}(): " +
                                                    $"Bad states of {nameof(PageInfos)} or {nameof(CurrentPageInfo)} or {nameof(CurrentPageVM)}");

            if (!TryLeaveCurrentPage(success: true))
                return;

            if (!isFullAuto)
            {
                if (await ShowDialogAsync(DlgTypeEnum.Question, LocalStr.FromThisMomentPreparationWizardStartsDoYouWantToContinue, "") != DlgReturnEnum.Yes)
                    return;
            }


            // Else: Prepare for wizard
            MoveNextFromWizard();

            IncBusyCounter();
            AutoInProgress = true;
            try
            {
                await RunAutoAsync();
            }
            catch (Exception exc)
            {
                // A failure that escapes RunAutoAsync is shown as an error dialog, and then the
                // run is ended through InterruptAsync with the same message.
                await ShowDialogAsync(DlgTypeEnum.Error, LocalStr.Error, exc.Message);
                await InterruptAsync(exc.Message);
            }
            finally
            {
                // The finally block releases the busy state even when the run or the interrupt
                // throws, so the commands become usable again.
                DecBusyCounter();
                AutoInProgress = false;
            }
        }

        /// <summary>
        /// Ends the wizard early. The current page is told it did not succeed, and its answer is
        /// ignored. The failure is recorded in Parameters, and the method jumps directly to the
        /// last (summary) page and enters it.
        /// </summary>
        private async Task InterruptAsync(string excMsg)
        {
            if (!(CurrentPageVM is WizardPageVM))
                throw new InvalidOperationException($"{nameof(MainWindowVM)}.Interrupt(): Not in wizard");

            (CurrentPageVM as WizardPageVM).OnMoveNext(success: false);


            Parameters.SuccCompleted = false;
            Parameters.ExcMsg = excMsg;

            //  Move to last last page of the Installation Summary
            SetWizardPage(PageInfos.Count - 1);
            await CurrentPageVM.OnEnterAsync();
        }

        // Called in StartAsync()
        private async Task RunAutoAsync()
        {
            // Visits pages until the last one is current or a step fails. Each page runs its own
            // automatic work, and then the method tries to leave it. Leaving is attempted even
            // after a failure, with success false.
            Parameters.SuccCompleted = false;
            bool success = true;

            while (pageInfos.IndexOf(CurrentPageInfo) < pageInfos.Count - 1 && success)
            {
                string pageTitle = CurrentPageVM.PageTitle;
                AutoStepInfo = string.Format(LocalStr.FMT_StepX1InProgress, pageTitle);
                // The index and the total leave out the password page and the final page. With 8
                // pages, prerequisites shows 1 of 6 and firewall rules shows 6 of 6.
                AutoStepInfoProgress = string.Format(LocalStr.FMT_StepX1FromX2, pageInfos.IndexOf(CurrentPageInfo), pageInfos.Count - 2);

                try
                {
                    await CurrentPageVM.RunAutoAsync();
                }
                catch (Exception e)
                {
                    // A page exception does not escape: its message is recorded with the page
                    // title, and the loop stops after this iteration.
                    Parameters.ExcMsg = string.Format(
                        LocalStr.FMT_PerformingActionsFailedOnPageX1FailedX2,
                        pageTitle,
                        e.Message);
                    success = false;
                }


                if (!TryLeaveCurrentPage(success: success))
                {
                    if (success)
                        Parameters.ExcMsg = string.Format(LocalStr.FMT_CanNotMoveToNextPageNotAllStepsDoneOnPageX1, pageTitle);
                    success = false;
                }

                // On success, MoveNextFromWizard eventually makes the final page current, which
                // ends the loop.
                if (success) // Success on current page
                    MoveNextFromWizard();
            }


            // After a failure, the method jumps straight to the summary page. This method never
            // sets SuccCompleted to true.
            if (!success)  // Something occurred. Exception or LeavePage failed
            {
                // Move to last last page of the Installation Summary
                Parameters.SuccCompleted = false;
                SetWizardPage(PageInfos.Count - 1);
            }

            // In both outcomes, the current page at this point is the final page, and it is
            // entered here.
            await CurrentPageVM.OnEnterAsync();
        }
        #endregion




        #region Properties
        public PageVMBase CurrentPageVM
        {
            get { return currentPageVM; }
            private set { currentPageVM = value; OnPropertyChanged(nameof(CurrentPageVM)); }
        }
        private PageVMBase currentPageVM;

        public PageInfo CurrentPageInfo
        {
            get { return currentPageInfo; }
            private set { currentPageInfo = value; OnPropertyChanged(nameof(CurrentPageInfo)); }
        }
        private PageInfo currentPageInfo;

        public List<PageInfo> PageInfos
        {
            get { return pageInfos; }
            private set { pageInfos = value; OnPropertyChanged(nameof(PageInfos)); }
        }
        private List<PageInfo> pageInfos;


        /// <summary>
        /// Returns to the welcome page. Install data is cleared, and PageInfos and CurrentPageInfo
        /// are nulled, so MoveNextAsync no longer treats the state as a wizard.
        /// </summary>
        void SetWelcomePage()  // Go back to standard (welcome) page
        {
            // Reset installation
            ResetInstallation();

            PageInfos = null;
            CurrentPageInfo = null;

            // The welcome view model is created once and reused, so the choice made on it is kept
            // when the user comes back.
            if (welcomePageVM == null)
                welcomePageVM = new WelcomePageVM(this);

            CurrentPageVM = welcomePageVM;
        }
        WelcomePageVM welcomePageVM;



        /// <summary>
        /// Clears both parameter sets and the progress values that pages bind to. It runs on every
        /// return to the welcome page and at each wizard start.
        /// </summary>
        void ResetInstallation()
        {
            //Parameters accessed from MainWindow
            InitPars.Clear();
            Parameters.Clear();


            //Parameters accesed from pages (UI)
            AutoStepInfo = "";
            AutoStepInfoProgress = "";

            ProgressVisible = false;
            StepProgress = 0;
            Progress2Visible = false;
            StepProgress2 = 0;
        }




        public InitialParameters InitPars { get; private set; }
        public Parameters Parameters { get; private set; }


        #endregion

        #region Common UI Methods (B U S Y   &   D I A L O G   &   A U T O)


        /// <summary>
        /// The decrement stops at zero, so an extra call cannot wrap the unsigned counter to its
        /// maximum and leave the window busy.
        /// </summary>
        public void DecBusyCounter()
        {
            lock (busyCounterLocker)
            {
                if (busyCounter > 0)
                    busyCounter--;
            }

            // Notifications are raised outside the lock, and the command states are re-queried, so
            // the buttons follow IsBusy.
            OnPropertyChanged(nameof(IsBusy));
            CommandManager.InvalidateRequerySuggested();
        }
        /// <summary>
        /// Busy calls may nest: IsBusy stays true until each increment is matched by a decrement.
        /// </summary>
        public void IncBusyCounter()
        {
            lock (busyCounterLocker)
            {
                busyCounter++;
            }
            OnPropertyChanged(nameof(IsBusy));
            CommandManager.InvalidateRequerySuggested();
        }
        uint busyCounter = 0;
        readonly object busyCounterLocker = new object();


        public bool IsBusy
        {
            get { lock (busyCounterLocker) { return busyCounter > 0; } }
        }




        public bool AutoInProgress
        {
            get { return autoInProgress; }
            set { autoInProgress = value; OnPropertyChanged(nameof(AutoInProgress)); }
        }
        bool autoInProgress = false;

        public string AutoStepInfo
        {
            get { return autoStepInfo; }
            set { autoStepInfo = value; OnPropertyChanged(nameof(AutoStepInfo)); }
        }
        string autoStepInfo = "";


        public string AutoStepInfoProgress
        {
            get { return autoStepInfoProgress; }
            set { autoStepInfoProgress = value; OnPropertyChanged(nameof(AutoStepInfoProgress)); }
        }
        string autoStepInfoProgress = "";


        public bool ProgressVisible
        {
            get { return progressVisible; }
            set { progressVisible = value; OnPropertyChanged(nameof(ProgressVisible)); }
        }
        bool progressVisible = false;

        public int StepProgress
        {
            get { return stepProgress; }
            set { stepProgress = value; OnPropertyChanged(nameof(StepProgress)); }
        }
        int stepProgress = 0;


        public bool Progress2Visible
        {
            get { return progress2Visible; }
            set { progress2Visible = value; OnPropertyChanged(nameof(Progress2Visible)); }
        }
        bool progress2Visible = false;

        public int StepProgress2
        {
            get { return stepProgress2; }
            set { stepProgress2 = value; OnPropertyChanged(nameof(StepProgress2)); }
        }
        int stepProgress2 = 0;



        /// <summary>
        /// Read from the rebranding source on every access. No change notification is raised for
        /// it.
        /// </summary>
        public string CdbName
        {
            get
            {
                return Rebranding.Rebranding.Instance.Source.CdbName;
            }
        }


        #endregion



        


        public bool IsDialogShown => Dialog != null;
        /// <summary>
        /// Setting a view shows it as the overlay, and setting null hides it. Both Dialog and
        /// IsDialogShown are notified.
        /// </summary>
        public UserControl Dialog
        {
            get => dialog;
            set
            {
                dialog = value;
                OnPropertyChanged(nameof(Dialog));
                OnPropertyChanged(nameof(IsDialogShown));
            }
        }
        UserControl dialog;
        /// <summary>
        /// A gate with a single slot: while one dialog is open, any other ShowDialogAsync call
        /// waits until it closes.
        /// </summary>
        readonly SemaphoreSlim dialogGate = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Builds the password dialog on the UI thread and awaits the dialog that InvokeAsync
        /// returns. The .Result here is a member of the returned DlgReturnObject, not a blocking
        /// Task wait. The password is read from the dialog's view model after it has closed. The
        /// tuple holds whether OK was pressed and the entered password.
        /// </summary>
        public async Task<Tuple<bool, string>> ShowPasswordDialogAsync(string oldPassword, string user, string userDetail)
        {
            EnterPwdDlgVM passwordVM = null;

            DlgReturnEnum result = (await await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                passwordVM = new EnterPwdDlgVM(user, userDetail);
                passwordVM.Password = oldPassword;

                return ShowDialogAsync(new EnterPwdDlg(), passwordVM);
            })).Result;

            return Tuple.Create(result == DlgReturnEnum.OK, passwordVM.Password);
        }

        /// <summary>
        /// Must be called on the UI thread. It shows the view as an overlay and completes when the
        /// dialog's view model calls CloseDlg.
        /// </summary>
        public async Task<DlgReturnObject> ShowDialogAsync(UserControl view, DlgVMBase dataContext)
        {
            TaskCompletionSource<DlgReturnObject> completion;

            Application.Current.Dispatcher.VerifyAccess();
            await dialogGate.WaitAsync();
            try
            {
                // Asynchronous continuations keep the awaiting code from running inside the
                // CloseDlg call itself.
                completion = new TaskCompletionSource<DlgReturnObject>(TaskCreationOptions.RunContinuationsAsynchronously);

                view.DataContext = dataContext;
                dataContext.CloseDlg = result =>
                {
                    this.Dialog = null;
                    // TrySetResult makes a second CloseDlg call harmless.
                    completion.TrySetResult(result);
                };

                Dialog = view;
                try
                {
                    return await completion.Task;
                }
                finally
                {
                    // The close callback is detached and the overlay cleared even if the wait ends
                    // abnormally, so a later call to CloseDlg on this view model has no effect.
                    dataContext.CloseDlg = null;
                    Dialog = null;
                }
            }
            finally
            {
                dialogGate.Release();
            }
        }

        /// <summary>
        /// Can be called from any thread. The dialog is created and shown through the dispatcher.
        /// </summary>
        public async Task<DlgReturnEnum> ShowDialogAsync(DlgTypeEnum type, string title, string subtitle, string text)
        {
            return (await await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                return ShowDialogAsync(new Dlg(), new DlgVM(type, title, subtitle, text));
            })).Result;
        }

        public Task<DlgReturnEnum> ShowDialogAsync(DlgTypeEnum type, string title, string text)
        {
            return ShowDialogAsync(type, title, "", text);
        }

        public async Task<DlgReturnEnum> ShowDialogAsync(DlgTypeEnum type, string title, UserControl textView)
        {
            return (await await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                return ShowDialogAsync(new Dlg(), new DlgVM(type, title, textView));
            })).Result;
        }

        /// <summary>
        /// The blocking wrappers below wait with GetResult. The dialog needs the UI dispatcher to
        /// open and close, so blocking that thread would keep it from ever finishing. This check
        /// throws instead.
        /// </summary>
        static void VerifyBackgroundDialogCall()
        {
            if (Application.Current.Dispatcher.CheckAccess())
                throw new InvalidOperationException("Synchronous installer dialogs must be called from a background thread.");
        }

        public bool ShowPasswordDialog(string oldPassword, string user, string userDetail, out string password)
        {
            VerifyBackgroundDialogCall();
            var result = ShowPasswordDialogAsync(oldPassword, user, userDetail).GetAwaiter().GetResult();
            password = result.Item2;
            return result.Item1;
        }

        public DlgReturnEnum ShowDialog(DlgTypeEnum type, string title, string subtitle, string text)
        {
            VerifyBackgroundDialogCall();
            return ShowDialogAsync(type, title, subtitle, text).GetAwaiter().GetResult();
        }

        public DlgReturnEnum ShowDialog(DlgTypeEnum type, string title, string text)
        {
            // Uses an empty subtitle. The thread check happens in the called overload.
            return ShowDialog(type, title, "", text);
        }

        public DlgReturnEnum ShowDialog(DlgTypeEnum type, string title, UserControl textView)
        {
            VerifyBackgroundDialogCall();
            return ShowDialogAsync(type, title, textView).GetAwaiter().GetResult();
        }
    }
    /// <summary>
    /// Pairs a wizard step title with a factory that builds a new page view model for a given main
    /// window view model.
    /// </summary>
    public sealed class PageInfo
    {
        public PageInfo(string info, Func<MainWindowVM, PageVMBase> createViewModel)
        {
            Info = info;
            // A null factory is rejected here, so SetWizardPage can call it without checking.
            CreateViewModel = createViewModel ?? throw new ArgumentNullException(nameof(createViewModel));
        }

        public string Info { get; }
        public Func<MainWindowVM, PageVMBase> CreateViewModel { get; }

        
    }
}
