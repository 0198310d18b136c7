/*
 * Declares callbacks for database installation to confirm an upgrade, choose and confirm a backup
 * file, and report main and secondary progress.
 */
using Melvitia.Setup.Common;
using System.Security.Cryptography;

namespace Melvitia.Setup.Installation
{
    #region IDatabaseInstallationInteraction
    interface IDatabaseInstallationInteraction
    {
        bool ConfirmUpgrade();
        string ChooseBackupFile();
        bool ConfirmBackup(string backupFile);
        void BeginProgress(bool secondary);
        void ReportProgress(int value);
        void ReportSecondaryProgress(int value);
        void EndProgress(bool secondary);
    }
    #endregion
}
