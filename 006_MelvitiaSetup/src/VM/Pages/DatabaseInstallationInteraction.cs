/*
 * Routes the questions and progress updates of a database installation to the main window view
 * model. Work that builds WPF objects, such as the upgrade text view and the save file dialog, is
 * run through Application.Current.Dispatcher.Invoke. That makes the call block until the UI thread
 * has finished it, so these methods can be called from a background worker. The three progress
 * methods share the window's progress properties. The secondary flag passed to BeginProgress and
 * EndProgress should match, so that the second bar is both shown and hidden.
 */
using Melvitia.Setup.Installation;
using Melvitia.Setup.Rebranding;
using Melvitia.Setup.VM.Dialogs;
using Melvitia.Setup.Views.Dialogs.TextViews;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Melvitia.Setup.VM.Pages
{
    internal sealed class DatabaseInstallationInteraction : IDatabaseInstallationInteraction
    {
        /// <summary>
        /// Every dialog and progress update goes through this view model.
        /// </summary>
        private readonly MainWindowVM window;

        public DatabaseInstallationInteraction(MainWindowVM window)
        {
            this.window = window;
        }

        public bool ConfirmUpgrade()
        {
            // The text view is a UserControl, so it has to be created on the UI thread. Invoke
            // returns only after the lambda has run, so textView is set before ShowDialog uses it.
            UserControl textView = null;
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    textView = new ContinueUpgradeTextView(); 
                })
            );
            // Only a Yes answer confirms the upgrade. No, or any other dialog result, gives false.
            return window.ShowDialog(DlgTypeEnum.Question,
                LocalStr.OldDbVerDetectedBackupUpgradeWillBePerformed, textView)
                == DlgReturnEnum.Yes;
        }

        public string ChooseBackupFile()
        {
            // Background priority still runs the picker on the UI thread. Invoke blocks the caller
            // until the user closes the dialog, and the object it returns is cast back to the
            // chosen path.
            return (string)Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Func<string>(
                () =>
                {
                    string prefix = Rebranding.Rebranding.Instance.Source.DatabaseName;
                    // The name is the database name, an underscore and a timestamp down to the
                    // second, so backups taken in different seconds never share a name.
                    string suggestedName = string.Format("{0}_{1}.bkp", prefix, DateTime.Now.ToString("yyyy_MM_dd__HH-mm-ss"));
                    string dir = System.IO.Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                        Rebranding.Rebranding.Instance.Source.CdbName);
                    try
                    {
                        System.IO.Directory.CreateDirectory(dir);
                    }
                    catch { }

                    SaveFileDialog dlg = new SaveFileDialog();
                    dlg.FileName = suggestedName; //specifies the default name
                    dlg.DefaultExt = ".bkp"; //adds default extension to filename
                    dlg.Filter = string.Format("{0} backups (.bkp)|*.bkp", prefix); //extension samples
                    dlg.InitialDirectory = dir;
                    // Cancelling or closing the dialog returns null, which callers must treat as
                    // "no backup file chosen".
                    if (!dlg.ShowDialog().GetValueOrDefault()) return null;

                    return dlg.FileName;
                }));
        }

        public bool ConfirmBackup(string backupFile)
        {
            // The chosen backup path is placed into the localized message, so the user sees where
            // the backup will be kept. Only Yes continues.
            return window.ShowDialog(DlgTypeEnum.Question, 
                LocalStr.LastAskBeforeUpgrade,
                string.Format(LocalStr.CheckAndKeepBackupFileBeforeContinue, backupFile))
                == DlgReturnEnum.Yes;
        }

        /// <summary>
        /// The primary bar is shown and reset to 0. The second bar is touched only when secondary
        /// is true.
        /// </summary>
        public void BeginProgress(bool secondary)
        {
            window.ProgressVisible = true;
            window.StepProgress = 0;
            if (secondary)
            {
                window.Progress2Visible = true;
                window.StepProgress2 = 0;
            }
        }
        public void ReportProgress(int value)
        {
            window.StepProgress = value;
        }
        public void ReportSecondaryProgress(int value)
        {
            window.StepProgress2 = value;
        }
        /// <summary>
        /// Mirrors BeginProgress: it hides and zeroes the same bars it showed.
        /// </summary>
        public void EndProgress(bool secondary)
        {
            window.ProgressVisible = false;
            window.StepProgress = 0;
            if (secondary)
            {
                window.Progress2Visible = false;
                window.StepProgress2 = 0;
            }
        }
    }
}
