//------------------------------------------------------------------------------
// Written by hand beside Resources.resx, in the form of Visual Studio's strongly typed resource
// class; nothing generates it. A string added to or removed from the .resx is added to or removed
// from here. The class and the strings that XAML reads with x:Static are public: x:Static finds
// public static members only.
//------------------------------------------------------------------------------

namespace Melvitia.Setup.Properties {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Melvitia.Setup.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add rules to allow the required ports on Windows Firewall.
        /// </summary>
        internal static string AddrulestoallowrequiredportsonWindowsFirewall {
            get {
                return ResourceManager.GetString("AddrulestoallowrequiredportsonWindowsFirewall", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add rules to Windows Firewall.
        /// </summary>
        internal static string AddrulestoWindowsFirewall {
            get {
                return ResourceManager.GetString("AddrulestoWindowsFirewall", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to CDBSQLSERVER SQL Server TCP/IP configuration.
        /// </summary>
        internal static string CDBSQLSERVERSQLServerTCPIPconfiguration {
            get {
                return ResourceManager.GetString("CDBSQLSERVERSQLServerTCPIPconfiguration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Check the backup file {0} and keep it before you continue..
        /// </summary>
        internal static string CheckAndKeepBackupFileBeforeContinue {
            get {
                return ResourceManager.GetString("CheckAndKeepBackupFileBeforeContinue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Choosing No will interrupt the installation. The installer cannot continue without the correct sa password..
        /// </summary>
        internal static string ChoosingNowillinterruptinstallationInstallercannotcontinuewithoutcorrectsapassword {
            get {
                return ResourceManager.GetString(("ChoosingNowillinterruptinstallationInstallercannotcontinuewithoutcorrectsapasswor" +
                        "d"), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configure and start the Alarm Notifier service.
        /// </summary>
        internal static string ConfigureandstartAlarmNotifierService {
            get {
                return ResourceManager.GetString("ConfigureandstartAlarmNotifierService", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configure and start the Datalink service.
        /// </summary>
        internal static string ConfigureandstartDatalinkService {
            get {
                return ResourceManager.GetString("ConfigureandstartDatalinkService", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Before the upgrade, the database is backed up to a file that you choose. Do you want to continue?.
        /// </summary>
        public static string ContinueUpgradeBackupFirst {
            get {
                return ResourceManager.GetString("ContinueUpgradeBackupFirst", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configure and start the SOAP service.
        /// </summary>
        internal static string ConfigureAndStartSOAPService {
            get {
                return ResourceManager.GetString("ConfigureAndStartSOAPService", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configured.
        /// </summary>
        internal static string Configured {
            get {
                return ResourceManager.GetString("Configured", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configure DB Manager and DB Viewer connection parameters for the current Windows user.
        /// </summary>
        internal static string ConfigureDBManagerandDBViewerconnectionparametersforcurrentwindowsuser {
            get {
                return ResourceManager.GetString("ConfigureDBManagerandDBViewerconnectionparametersforcurrentwindowsuser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configure services.
        /// </summary>
        internal static string ConfigureServices {
            get {
                return ResourceManager.GetString("ConfigureServices", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configure the SOAP service, the Alarm Notifier service and the Datalink service.
        /// </summary>
        internal static string ConfigureSOAPServiceAlarmNotifierServiceAndDatalinkService {
            get {
                return ResourceManager.GetString("ConfigureSOAPServiceAlarmNotifierServiceAndDatalinkService", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configure the Web Viewer.
        /// </summary>
        internal static string ConfigureWebViewer {
            get {
                return ResourceManager.GetString("ConfigureWebViewer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configuring {0} listening port failed: {1}.
        /// </summary>
        internal static string ConfiguringX1listeningportfailedX2 {
            get {
                return ResourceManager.GetString("ConfiguringX1listeningportfailedX2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configure and start the Web Viewer.
        /// </summary>
        internal static string ConfiugreAndStartWebViewer {
            get {
                return ResourceManager.GetString("ConfiugreAndStartWebViewer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Created.
        /// </summary>
        internal static string Created {
            get {
                return ResourceManager.GetString("Created", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create the read-only account (reader).
        /// </summary>
        internal static string Createreadonlyreaderaccount {
            get {
                return ResourceManager.GetString("Createreadonlyreaderaccount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create the read / restricted write account (reader_extra).
        /// </summary>
        internal static string Createreadrestrictedwritereaderextraaccount {
            get {
                return ResourceManager.GetString("Createreadrestrictedwritereaderextraaccount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create the read / write account (writer).
        /// </summary>
        internal static string Createreadwritewriteraccount {
            get {
                return ResourceManager.GetString("Createreadwritewriteraccount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create / upgrade database.
        /// </summary>
        internal static string CreateUpgradeDatabase {
            get {
                return ResourceManager.GetString("CreateUpgradeDatabase", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create / upgrade the database.
        /// </summary>
        internal static string CreateUpgradeDb {
            get {
                return ResourceManager.GetString("CreateUpgradeDb", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to database administrator.
        /// </summary>
        internal static string databaseadministrator {
            get {
                return ResourceManager.GetString("databaseadministrator", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Database doesn&apos;t exist.
        /// </summary>
        internal static string Databasedoesntexists {
            get {
                return ResourceManager.GetString("Databasedoesntexists", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Database exists.
        /// </summary>
        internal static string Databaseexists {
            get {
                return ResourceManager.GetString("Databaseexists", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Database is corrupted.
        /// </summary>
        internal static string Databaseiscorrupted {
            get {
                return ResourceManager.GetString("Databaseiscorrupted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Database is empty.
        /// </summary>
        internal static string Databaseisempty {
            get {
                return ResourceManager.GetString("Databaseisempty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Database is a system database.
        /// </summary>
        internal static string Databaseissystem {
            get {
                return ResourceManager.GetString("Databaseissystem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Database structure is of a newer version.
        /// </summary>
        internal static string Databasestructureisofnewerversion {
            get {
                return ResourceManager.GetString("Databasestructureisofnewerversion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Database structure is of an older version.
        /// </summary>
        internal static string Databasestructureisofolderversion {
            get {
                return ResourceManager.GetString("Databasestructureisofolderversion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to DB Manager and DB Viewer installation.
        /// </summary>
        internal static string DBManagerandDBViewerinstallation {
            get {
                return ResourceManager.GetString("DBManagerandDBViewerinstallation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to PDF files (*.pdf)|*.pdf.
        /// </summary>
        internal static string DLG_FILTER_PDFfiles {
            get {
                return ResourceManager.GetString("DLG_FILTER_PDFfiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do you want to try to enter its password again?.
        /// </summary>
        internal static string DoYouWantToTryToEnterItsPwdAgain {
            get {
                return ResourceManager.GetString("DoYouWantToTryToEnterItsPwdAgain", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error.
        /// </summary>
        internal static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error:.
        /// </summary>
        internal static string ErrorWithDoubleColon {
            get {
                return ResourceManager.GetString("ErrorWithDoubleColon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to detect a 64-bit OS.
        /// </summary>
        internal static string FailedToDetect64bitOS {
            get {
                return ResourceManager.GetString("FailedToDetect64bitOS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to detect the installed SQL Server.
        /// </summary>
        internal static string FailedtodetectinstalledSqlServer {
            get {
                return ResourceManager.GetString("FailedtodetectinstalledSqlServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to detect the OS version.
        /// </summary>
        internal static string FailedToDetectOSVersion {
            get {
                return ResourceManager.GetString("FailedToDetectOSVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to generate the report. Error:.
        /// </summary>
        internal static string FailedtogeneratereportError {
            get {
                return ResourceManager.GetString("FailedtogeneratereportError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Final.
        /// </summary>
        internal static string Final {
            get {
                return ResourceManager.GetString("Final", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Firewall rules.
        /// </summary>
        internal static string FirewallRules {
            get {
                return ResourceManager.GetString("FirewallRules", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Account {0} already exists in the database, but the entered password does not match it..
        /// </summary>
        internal static string FMT_AccountX1AlreadyExistsInTheDatabaseButEntered {
            get {
                return ResourceManager.GetString("FMT_AccountX1AlreadyExistsInTheDatabaseButEntered", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cannot move to the next page: not all steps are done on page {0}..
        /// </summary>
        internal static string FMT_CanNotMoveToNextPageNotAllStepsDoneOnPageX1 {
            get {
                return ResourceManager.GetString("FMT_CanNotMoveToNextPageNotAllStepsDoneOnPageX1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cannot obtain the service state: {0}.
        /// </summary>
        internal static string FMT_CannotobtainservicestateX1 {
            get {
                return ResourceManager.GetString("FMT_CannotobtainservicestateX1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configuring the Alarm Notifier service processor failed: {0}.
        /// </summary>
        internal static string FMT_ConfiguringAlarmNotifierserviceprocessorfailedX1 {
            get {
                return ResourceManager.GetString("FMT_ConfiguringAlarmNotifierserviceprocessorfailedX1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configuring the Datalink service processor failed: {0}.
        /// </summary>
        internal static string FMT_ConfiguringDatalinkserviceprocessorfailedX1 {
            get {
                return ResourceManager.GetString("FMT_ConfiguringDatalinkserviceprocessorfailedX1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configuring the SOAP server processor failed: {0}.
        /// </summary>
        internal static string FMT_ConfiguringSOAPserverprocessorfailedX1 {
            get {
                return ResourceManager.GetString("FMT_ConfiguringSOAPserverprocessorfailedX1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configuring {0} DB connection parameters failed: {1}.
        /// </summary>
        internal static string FMT_ConfiguringX1DBconnectionparametersfailedX2 {
            get {
                return ResourceManager.GetString("FMT_ConfiguringX1DBconnectionparametersfailedX2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Database is not {0}.
        /// </summary>
        internal static string FMT_DatabaseisnotX1 {
            get {
                return ResourceManager.GetString("FMT_DatabaseisnotX1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Detection result: {0}.
        /// </summary>
        internal static string FMT_DetectionresultX1 {
            get {
                return ResourceManager.GetString("FMT_DetectionresultX1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Installation was not completed. Exit code: {0}.
        /// </summary>
        internal static string FMT_InstallationwasnotcompletedExitcodeX1 {
            get {
                return ResourceManager.GetString("FMT_InstallationwasnotcompletedExitcodeX1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Installation was not completed. Exit code: {0}. Additional info: {1}.
        /// </summary>
        internal static string FMT_InstallationwasnotcompletedExitcodeX1AditionalinfoX2 {
            get {
                return ResourceManager.GetString("FMT_InstallationwasnotcompletedExitcodeX1AditionalinfoX2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No available port found for {0}.
        /// </summary>
        internal static string FMT_NoavailableportfoundforX1 {
            get {
                return ResourceManager.GetString("FMT_NoavailableportfoundforX1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password for account {0} was not entered..
        /// </summary>
        internal static string FMT_PasswordforaccountX1wasnotentered {
            get {
                return ResourceManager.GetString("FMT_PasswordforaccountX1wasnotentered", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Performing actions failed on page {0}: {1}.
        /// </summary>
        internal static string FMT_PerformingActionsFailedOnPageX1FailedX2 {
            get {
                return ResourceManager.GetString("FMT_PerformingActionsFailedOnPageX1FailedX2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Step {0} from {1}.
        /// </summary>
        internal static string FMT_StepX1FromX2 {
            get {
                return ResourceManager.GetString("FMT_StepX1FromX2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Step {0} in progress.
        /// </summary>
        internal static string FMT_StepX1InProgress {
            get {
                return ResourceManager.GetString("FMT_StepX1InProgress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} one-click installer - final page.
        /// </summary>
        internal static string FMT_X1oneclickinstallerfinalpage {
            get {
                return ResourceManager.GetString("FMT_X1oneclickinstallerfinalpage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to From this moment the preparation wizard starts. Do you want to continue?.
        /// </summary>
        internal static string FromThisMomentPreparationWizardStartsDoYouWantToContinue {
            get {
                return ResourceManager.GetString("FromThisMomentPreparationWizardStartsDoYouWantToContinue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Generate a PDF report to a file.
        /// </summary>
        internal static string GeneratePDFreporttofile {
            get {
                return ResourceManager.GetString("GeneratePDFreporttofile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to If you choose No, a new password will be generated..
        /// </summary>
        internal static string IfYouChooseNoNewPwdWillBeGenerated {
            get {
                return ResourceManager.GetString("IfYouChooseNoNewPwdWillBeGenerated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Install Database Manager and Database Viewer.
        /// </summary>
        internal static string InstallDatabaseManagerDatabaseandViewer {
            get {
                return ResourceManager.GetString("InstallDatabaseManagerDatabaseandViewer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Install DB Manager / DB Viewer.
        /// </summary>
        internal static string InstallDBManagerDBViewer {
            get {
                return ResourceManager.GetString("InstallDBManagerDBViewer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Installed.
        /// </summary>
        internal static string Installed {
            get {
                return ResourceManager.GetString("Installed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Installed, but an old, not supported version.
        /// </summary>
        internal static string Installedbutoldnotsupportedversion {
            get {
                return ResourceManager.GetString("Installedbutoldnotsupportedversion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Install Microsoft SQL Server.
        /// </summary>
        internal static string InstallMicrosoftSQLServer {
            get {
                return ResourceManager.GetString("InstallMicrosoftSQLServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Install SQL Server.
        /// </summary>
        internal static string InstallSQLServer {
            get {
                return ResourceManager.GetString("InstallSQLServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Interrupted by the user.
        /// </summary>
        internal static string InterruptedByUser {
            get {
                return ResourceManager.GetString("InterruptedByUser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This is the last question before the upgrade. Do you want to upgrade the database now?.
        /// </summary>
        internal static string LastAskBeforeUpgrade {
            get {
                return ResourceManager.GetString("LastAskBeforeUpgrade", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manually run installers.
        /// </summary>
        internal static string Manuallyruninstallers {
            get {
                return ResourceManager.GetString("Manuallyruninstallers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not configured.
        /// </summary>
        internal static string Notconfigured {
            get {
                return ResourceManager.GetString("Notconfigured", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not created yet.
        /// </summary>
        internal static string Notcreatedyet {
            get {
                return ResourceManager.GetString("Notcreatedyet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not enough rights.
        /// </summary>
        internal static string Notenoughrights {
            get {
                return ResourceManager.GetString("Notenoughrights", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not installed.
        /// </summary>
        internal static string NotInstalled {
            get {
                return ResourceManager.GetString("NotInstalled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not set yet.
        /// </summary>
        internal static string Notsetyet {
            get {
                return ResourceManager.GetString("Notsetyet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not started.
        /// </summary>
        internal static string NotStarted {
            get {
                return ResourceManager.GetString("NotStarted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to OK, can connect to the server.
        /// </summary>
        internal static string OKcanconnecttoserver {
            get {
                return ResourceManager.GetString("OKcanconnecttoserver", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to An old database version was detected. A backup and an upgrade will be performed..
        /// </summary>
        internal static string OldDbVerDetectedBackupUpgradeWillBePerformed {
            get {
                return ResourceManager.GetString("OldDbVerDetectedBackupUpgradeWillBePerformed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Old, not supported SQL Server.
        /// </summary>
        internal static string OldnotsupportedSqlServer {
            get {
                return ResourceManager.GetString("OldnotsupportedSqlServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The OS is not 64-bit.
        /// </summary>
        internal static string OSisNotX64 {
            get {
                return ResourceManager.GetString("OSisNotX64", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SQL Server needs a 64-bit operating system. Install the system on a 64-bit OS..
        /// </summary>
        internal static string OSisNotX64explanation {
            get {
                return ResourceManager.GetString("OSisNotX64explanation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The OS version is not supported.
        /// </summary>
        internal static string OsVersionNotSupported {
            get {
                return ResourceManager.GetString("OsVersionNotSupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to This version of the operating system is not supported by the SQL Server that the installer installs..
        /// </summary>
        internal static string OsVersionNotSupportedExplanation {
            get {
                return ResourceManager.GetString("OsVersionNotSupportedExplanation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password length must be between 4 and 128 characters.
        /// </summary>
        internal static string Passwordlengthmustbebetween4and128characters {
            get {
                return ResourceManager.GetString("Passwordlengthmustbebetween4and128characters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Passwords.
        /// </summary>
        internal static string Passwords {
            get {
                return ResourceManager.GetString("Passwords", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Prepared.
        /// </summary>
        internal static string Prepared {
            get {
                return ResourceManager.GetString("Prepared", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Prerequisites.
        /// </summary>
        internal static string Prerequisities {
            get {
                return ResourceManager.GetString("Prerequisities", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Read only.
        /// </summary>
        internal static string Readonly {
            get {
                return ResourceManager.GetString("Readonly", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Read-only rights.
        /// </summary>
        internal static string Readonlyrights {
            get {
                return ResourceManager.GetString("Readonlyrights", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Read / restricted write.
        /// </summary>
        internal static string Readrestrictedwrite {
            get {
                return ResourceManager.GetString("Readrestrictedwrite", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Read / write.
        /// </summary>
        internal static string Readwrite {
            get {
                return ResourceManager.GetString("Readwrite", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Running.
        /// </summary>
        internal static string Running {
            get {
                return ResourceManager.GetString("Running", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The selected file already exists. Cannot continue..
        /// </summary>
        internal static string SelectedFileAlreadyExistsCannotContinue {
            get {
                return ResourceManager.GetString("SelectedFileAlreadyExistsCannotContinue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to CREATE LOGIN [{0}] WITH PASSWORD = N&apos;{1}&apos;, CHECK_POLICY = OFF;
        ///USE [{2}];
        ///CREATE USER [{0}] FOR LOGIN [{0}];
        ///ALTER ROLE dldb_reader ADD MEMBER [{0}];.
        /// </summary>
        internal static string SQL_CREATE_READER {
            get {
                return ResourceManager.GetString("SQL_CREATE_READER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to CREATE LOGIN [{0}] WITH PASSWORD = N&apos;{1}&apos;, CHECK_POLICY = OFF;
        ///USE [{2}];
        ///CREATE USER [{0}] FOR LOGIN [{0}];
        ///ALTER ROLE dldb_reader ADD MEMBER [{0}];
        ///ALTER ROLE dldb_restricted_writer ADD MEMBER [{0}];.
        /// </summary>
        internal static string SQL_CREATE_RESTRICTED_WRITER {
            get {
                return ResourceManager.GetString("SQL_CREATE_RESTRICTED_WRITER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to CREATE LOGIN [{0}] WITH PASSWORD = N&apos;{1}&apos;, CHECK_POLICY = OFF;
        ///USE [{2}];
        ///CREATE USER [{0}] FOR LOGIN [{0}];
        ///ALTER ROLE dldb_reader ADD MEMBER [{0}];
        ///ALTER ROLE dldb_writer ADD MEMBER [{0}];.
        /// </summary>
        internal static string SQL_CREATE_WRITER {
            get {
                return ResourceManager.GetString("SQL_CREATE_WRITER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SQL Server instance CDBSQLSERVER.
        /// </summary>
        internal static string SQLServerinstanceCDBSQLSERVER {
            get {
                return ResourceManager.GetString("SQLServerinstanceCDBSQLSERVER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SQL Server is installed, but it is unable to connect using sa. Do you want to re-enter the password for sa?.
        /// </summary>
        internal static string SQLServerisinstalledbutitisunabletoconnectusingsaDoyouwanttoreenterthepasswordforsa {
            get {
                return ResourceManager.GetString(("SQLServerisinstalledbutitisunabletoconnectusingsaDoyouwanttoreenterthepasswordfor" +
                        "sa"), resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SQL Server is unreachable.
        /// </summary>
        internal static string Sqlserverisunreachable {
            get {
                return ResourceManager.GetString("Sqlserverisunreachable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to SQL Server service state.
        /// </summary>
        internal static string SQLServerservicestate {
            get {
                return ResourceManager.GetString("SQLServerservicestate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Stopped.
        /// </summary>
        internal static string Stopped {
            get {
                return ResourceManager.GetString("Stopped", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to System administrator account (sa) password.
        /// </summary>
        internal static string Systemadministratoraccountsapassword {
            get {
                return ResourceManager.GetString("Systemadministratoraccountsapassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to log in.
        /// </summary>
        internal static string Unabletologin {
            get {
                return ResourceManager.GetString("Unabletologin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to parse the MS SQL version.
        /// </summary>
        internal static string UnableToParseMssqlVersion {
            get {
                return ResourceManager.GetString("UnableToParseMssqlVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Waiting for configuration.
        /// </summary>
        internal static string Waitingforconfigure {
            get {
                return ResourceManager.GetString("Waitingforconfigure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Waiting for the created database.
        /// </summary>
        internal static string Waitingforcreateddatabase {
            get {
                return ResourceManager.GetString("Waitingforcreateddatabase", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Waiting for Datalink service configuration.
        /// </summary>
        internal static string WaitingforDatalinkServiceconfiguration {
            get {
                return ResourceManager.GetString("WaitingforDatalinkServiceconfiguration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Waiting for DB Manager / DB Viewer install.
        /// </summary>
        internal static string WaitingforDBManagerDBViewerinstall {
            get {
                return ResourceManager.GetString("WaitingforDBManagerDBViewerinstall", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Waiting for install.
        /// </summary>
        internal static string Waitingforinstall {
            get {
                return ResourceManager.GetString("Waitingforinstall", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Waiting for SOAP server preparation.
        /// </summary>
        internal static string WaitingforSOAPServerpreparation {
            get {
                return ResourceManager.GetString("WaitingforSOAPServerpreparation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Waiting for SQL Server installation.
        /// </summary>
        internal static string WaitingforSQLServerinstallation {
            get {
                return ResourceManager.GetString("WaitingforSQLServerinstallation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Waiting for the SQL Server service to run.
        /// </summary>
        internal static string WaitingforSqlServerservicerunning {
            get {
                return ResourceManager.GetString("WaitingforSqlServerservicerunning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Waiting for SQL Server TCP/IP configuration.
        /// </summary>
        internal static string WaitingforSQLServerTCPIPconfiguration {
            get {
                return ResourceManager.GetString("WaitingforSQLServerTCPIPconfiguration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Welcome.
        /// </summary>
        internal static string Welcome {
            get {
                return ResourceManager.GetString("Welcome", resourceCulture);
            }
        }
    }
}
