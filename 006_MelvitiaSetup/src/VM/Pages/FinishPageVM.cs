/*
 * Drives the final wizard page. Each time the page is entered, it copies the overall success flag
 * from the shared Parameters. It then builds a timestamped PDF path in the CdbName folder under
 * the user's Personal folder and writes the installation report there. The user can open Explorer
 * with that report selected, or write another copy to a file of their choice. Report failures are
 * shown in error dialogs instead of propagating. Next is never enabled and Quit is always shown,
 * so the user leaves the wizard from here.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Melvitia.Setup.Common.MVVM;
using Melvitia.Setup.Views.Pages;
using Microsoft.Win32;
using Melvitia.Setup.VM.Dialogs;
using Melvitia.Setup.Reporting;
using System.Diagnostics;
using System.IO;
using Melvitia.Setup.Rebranding;

namespace Melvitia.Setup.VM.Pages
{
    class FinishPageVM : PageVMBase
    {
        /// <summary>
        /// Starts empty rather than null, so bindings show nothing before OnEnterAsync builds the
        /// path.
        /// </summary>
        private string reportFile = "";
        private string reportFileOnly;
        private bool succDone;

        /// <summary>
        /// One generator serves both the automatic report on entry and the on-demand copies from
        /// GenReportCmd.
        /// </summary>
        private readonly InstallationReportGenerator reportGenerator = new InstallationReportGenerator();

        public FinishPageVM(MainWindowVM mainWindowVM) : base(mainWindowVM)
        {
            View = new FinishPageView();
            View.DataContext = this;
            InitCmds();
        }

        public override bool QuitBtnVisible
        {
            get
            {
                return true;
            }
        }

        public override async Task OnEnterAsync()
        {
            SuccDone = mainWindowVM.Parameters.SuccCompleted;

            DateTime now = DateTime.Now;
            // The file name is the report prefix, an underscore, a timestamp down to the second
            // and ".pdf". ReportFileOnly holds just the name, and ReportFile holds the full path.
            ReportFileOnly = string.Format("{0}_{1}.pdf", Rebranding.Rebranding.Instance.Source.ReportFileNamePrefix, now.ToString("yyyy_MM_dd__HH-mm-ss"));
            ReportFile = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.Personal), 
                Rebranding.Rebranding.Instance.Source.CdbName,
                ReportFileOnly);

            // An exception from Generate is shown with its message and a debug dump, and entering
            // the page still completes. ReportFile keeps its path even if no file was written.
            try
            {
                reportGenerator.Generate(mainWindowVM.Parameters, ReportFile);
            }
            catch (Exception ex)
            {
                await mainWindowVM.ShowDialogAsync(DlgTypeEnum.Error, LocalStr.FailedtogeneratereportError, LocalStr.ErrorWithDoubleColon, ex.Message + Environment.NewLine + Environment.NewLine + StringUtils.StringHelper.ExceptionToDebugStr(ex));
            }
        }

        public override bool CanMoveNext
        {
            get
            {
                // There is no page after this one.
                return false;
            }
        }

        public override string PageTitle
        {
            get { return string.Format(LocalStr.FMT_X1oneclickinstallerfinalpage, Rebranding.Rebranding.Instance.Source.CdbName); }
        }

        public string ReportFile
        {
            get { return reportFile; }
            set
            {
                reportFile = value;
                OnPropertyChanged("ReportFile");
            }
        }

        public RelayCommand OpenFolderCmd { get; private set; }
        public RelayCommand GenReportCmd { get; private set; }

        public void InitCmds()
        {
            // Opens Explorer at the automatically generated report, not at any copy saved through
            // GenReportCmd.
            OpenFolderCmd = new RelayCommand(o =>
            {
                OpenReportContainingFolder();
            });

            // The lambda is async so the error and information dialogs can be awaited inside the
            // command.
            GenReportCmd = new RelayCommand(async o =>
            {
                SaveFileDialog dlg = new SaveFileDialog();
                dlg.Title = LocalStr.GeneratePDFreporttofile;
                dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                dlg.Filter = LocalStr.DLG_FILTER_PDFfiles;
                dlg.FilterIndex = 1;
                // CheckFileExists is off so a new name can be typed. The overwrite prompt is off
                // because an existing file is refused below instead.
                dlg.CheckFileExists = false;
                dlg.OverwritePrompt = false;
                // Cancelling the dialog ends the command without generating anything.
                if(dlg.ShowDialog().GetValueOrDefault()==false) return;
                if(File.Exists(dlg.FileName))
                {
                    await mainWindowVM.ShowDialogAsync(DlgTypeEnum.Information, LocalStr.SelectedFileAlreadyExistsCannotContinue,
                        dlg.FileName);
                    return;
                }
                try
                {
                    reportGenerator.Generate(mainWindowVM.Parameters, dlg.FileName);
                    // Explorer is opened only after Generate returns. The path is quoted inside
                    // the /select argument so spaces in it survive.
                    Process.Start("explorer.exe", string.Format("/select, \"{0}\"", dlg.FileName));
                }
                catch (Exception ex)
                {
                    await mainWindowVM.ShowDialogAsync(DlgTypeEnum.Error, LocalStr.FailedtogeneratereportError, LocalStr.ErrorWithDoubleColon, ex.Message + Environment.NewLine + Environment.NewLine + StringUtils.StringHelper.ExceptionToDebugStr(ex));
                }
            });
        }

        public void OpenReportContainingFolder()
        {
            Process.Start("explorer.exe", string.Format("/select, \"{0}\"", ReportFile));
        }

        public string ReportFileOnly
        {
            get { return reportFileOnly; }
            set { reportFileOnly = value; OnPropertyChanged("ReportFileOnly"); }
        }

        public bool SuccDone
        {
            get { return succDone; }
            set {
                succDone = value;
                OnPropertyChanged("SuccDone");
            }
        }
    }
}
