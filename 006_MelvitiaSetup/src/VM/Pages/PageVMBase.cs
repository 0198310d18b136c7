/*
 * Provides the base types for the wizard pages. BaseWorker is a unit of work that runs against a
 * page. PageVMBase holds the shared main window view model, the Steps list and the View, and gives
 * defaults that hide every button and block Next. Its RunOperationAsync runs a worker on a thread
 * pool thread under the selected UI culture, keeps the busy counter balanced, and shows or
 * rethrows errors. WizardPageVM shows Next and Interrupt only outside automatic mode, and records
 * a PageResult each time the user moves on.
 */
using Melvitia.Setup.Common.MVVM;
using Melvitia.Setup.VM.Dialogs;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using Melvitia.Setup.Rebranding;
using Melvitia.StringUtils;

namespace Melvitia.Setup.VM.Pages
{
    public abstract class BaseWorker
    {
        /// <summary>
        /// RunOperationAsync calls this on a thread pool thread, with the calling page as argument.
        /// Workers cast the page to their own page type.
        /// </summary>
        public abstract void Execute(PageVMBase page);
    }

    public abstract class PageVMBase : ViewModelBase
    {
        public MainWindowVM mainWindowVM;

        public abstract string PageTitle { get;  }

        public PageVMBase(MainWindowVM mainWindowVM)
        {
            this.mainWindowVM = mainWindowVM;
            Steps = new List<StepInfo>();
        }

        /// <summary>
        /// By default every button is hidden and Next is blocked, so each page overrides only what
        /// it needs.
        /// </summary>
        public virtual bool MoveBackBtnVisible { get { return false; } }
        public virtual bool MoveNextBtnVisible { get { return false; } }
        public virtual bool StartBtnVisible { get { return false; } }
        public virtual bool InterruptBtnVisible { get { return false; } }
        public virtual bool QuitBtnVisible { get { return false; } }
        public virtual bool CanMoveNext { get { return false; } }

        public virtual bool OnMoveNext(bool success)
        {
            return true;
        }

        public virtual Task OnEnterAsync()
        {
            return Task.CompletedTask;
        }

        public virtual Task RunAutoAsync()
        {
            return Task.CompletedTask;
        }

        public List<StepInfo> Steps { get; private set; }
        public UserControl View { get; protected set; }

        protected async Task RunOperationAsync(BaseWorker worker, bool refresh = false)
        {
            // The counter is raised before the work and lowered in the outer finally, so it stays
            // balanced on success, on a shown error and on a rethrow.
            mainWindowVM.IncBusyCounter();
            mainWindowVM.StepProgress = 0;
            try
            {
                try
                {
                    await Task.Run(() =>
                    {
                        // Thread pool threads keep whatever culture they had. The UI culture is
                        // switched to LanguageGlob.SelectedCulture for the worker and restored
                        // afterwards, before the thread returns to the pool.
                        CultureInfo origCult = Thread.CurrentThread.CurrentUICulture;
                        try
                        {
                            Thread.CurrentThread.CurrentUICulture = LanguageGlob.SelectedCulture;
                            worker.Execute(this);
                        }
                        finally
                        {
                            Thread.CurrentThread.CurrentUICulture = origCult;
                        }
                    });
                }
                catch (Exception ex)
                {
                    // During an automatic run the exception reaches the caller, and the refresh
                    // below is skipped. Interactively, it is shown in a dialog instead.
                    if (mainWindowVM.AutoInProgress) throw;
                    await mainWindowVM.ShowDialogAsync(DlgTypeEnum.Error, LocalStr.Error, ex.Message);
                }

                // The refresh runs after success and also after an error has been shown.
                if(refresh) await OnEnterAsync();
            }
            finally
            {
                mainWindowVM.DecBusyCounter();
            }
        }

        public string CdbName => Rebranding.Rebranding.Instance.Source.CdbName;
    }

    public abstract class WizardPageVM : PageVMBase
    {
        public WizardPageVM(MainWindowVM mainWindowVM) : base(mainWindowVM)
        {
        }

        public override bool MoveNextBtnVisible
        {
            get { return !mainWindowVM.AutoInProgress; }
        }

        public override bool InterruptBtnVisible
        {
            get { return !mainWindowVM.AutoInProgress; }
        }

        public override bool OnMoveNext(bool success)
        {
            // Steps is stored by reference, so later changes the page makes to its own list also
            // appear in this result. SuccDone is true only when the page allows Next and the
            // caller reports success.
            mainWindowVM.Parameters.PageResults.Add(new PageResult
            {
                PageTitle = PageTitle,
                Steps = Steps,
                SuccDone = CanMoveNext && success
            });
            return true;
        }
    }
}
