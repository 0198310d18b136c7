/*
 * Inspects the target database as sa and records in a DatabaseCheckResult whether the wizard may
 * go on, what state the database is in and which accounts work. Check first copies missing
 * passwords from initialParameters into credentials. It then resets the result to a blocked
 * default and checks the connection, then the structure. Only for an intact current database does
 * it log in as each account with its password. Each account that passes writes its Created flag
 * and password into parameters, so the credentials, the result and the parameters are all changed
 * by one call.
 */
using Melvitia.MelvitiaDatabase;
using Melvitia.Setup.Properties;
using Melvitia.Setup.Rebranding;
using Melvitia.Setup.VM;
using LocalStr = Melvitia.Setup.Properties.Resources;

namespace Melvitia.Setup.Installation
{
    sealed class DatabaseInspector
    {
        public void Check(Parameters parameters, InitialParameters initialParameters, DatabaseCredentials credentials, DatabaseCheckResult result)
        {
            // Clearing the pool makes the checks below open new connections rather than reuse
            // pooled ones from earlier checks.
            Cdb.ClearConnectionPool();

            if (initialParameters.IsSet)
            {
                // Использовать externa пароли, если они не заданы настройками.
                if (!credentials.ReaderPwdWasSet)
                {
                    // The flag is set even when the copied value is null or empty, so the account
                    // is then tried with that value and later calls keep it.
                    credentials.ReaderPwd = initialParameters.ReaderPwd;
                    credentials.ReaderPwdWasSet = true;
                }

                if (!credentials.ReaderExtraPwdWasSet)
                {
                    credentials.ReaderExtraPwd = initialParameters.ReaderExtraPwd;
                    credentials.ReaderExtraPwdWasSet = true;
                }

                if (!credentials.WriterPwdWasSet)
                {
                    credentials.WriterPwd = initialParameters.WriterPwd;
                    credentials.WriterPwdWasSet = true;
                }
            }

            // After this reset, only accounts verified below write their flag and password back
            // into parameters.
            parameters.ClearParsAboutReaderWriter();
            // Start blocked; the system, rights, newer, corrupt and foreign outcomes, and any
            // unmatched value, never clear this.
            result.DbExistsButProblemAndCanNotContinueWizard = true;
            result.IsDbCreatedUpgraded = result.DbIsOfOldDbApiVersion =
                result.IsReaderCreated = result.IsReaderExtraCreated =
                result.IsWriterCreated = false;
            // The account texts keep this waiting text on every path except a current database.
            result.ReaderText = result.ReaderExtraText = result.WriterText = LocalStr.Waitingforcreateddatabase;

            // Every database-level check here runs with the sa connection parameters.
            CheckConnectionToDatabaseResultEnum resultSa = new Cdb(parameters.ConnParsSa).CheckConnectionToDatabase();

            switch (resultSa)
            {
                // A missing database does not block the wizard because DatabaseInstaller can
                // create it; the early return leaves all account flags false.
                case CheckConnectionToDatabaseResultEnum.DatabaseDoesntExists:
                    result.DbCreatedUpgradedText = LocalStr.Databasedoesntexists;
                    result.DbExistsButProblemAndCanNotContinueWizard = false;
                    return;
                case CheckConnectionToDatabaseResultEnum.DatabaseIsSystem:
                    result.DbCreatedUpgradedText = LocalStr.Databaseissystem;
                    return;
                case CheckConnectionToDatabaseResultEnum.NotEnoughRightsForCheckingProperties:
                    result.DbCreatedUpgradedText = LocalStr.Notenoughrights;
                    return;
                case CheckConnectionToDatabaseResultEnum.ReadOnlyRightsForCheckingProperties:
                    result.DbCreatedUpgradedText = LocalStr.Readonlyrights;
                    return;
                case CheckConnectionToDatabaseResultEnum.Ok:
                    // The structure is examined only after the connection check reports Ok.
                    CheckMelvitiaDatabaseResultEnum resCdb = new Cdb(parameters.ConnParsSa).CheckMelvitiaDatabase();

                    switch (resCdb)
                    {
                        // An older structure lets the wizard go on to an upgrade, but the accounts
                        // are not tested and stay in the waiting state.
                        case CheckMelvitiaDatabaseResultEnum.Older:
                            result.DbCreatedUpgradedText = LocalStr.Databasestructureisofolderversion;
                            result.DbExistsButProblemAndCanNotContinueWizard = false;
                            result.DbIsOfOldDbApiVersion = true;
                            break;
                        case CheckMelvitiaDatabaseResultEnum.Newer:
                            result.DbCreatedUpgradedText = LocalStr.Databasestructureisofnewerversion;
                            break;
                        case CheckMelvitiaDatabaseResultEnum.Corrupt:
                            result.DbCreatedUpgradedText = LocalStr.Databaseiscorrupted;
                            break;
                        case CheckMelvitiaDatabaseResultEnum.NotMelvitiaDb:
                            result.DbCreatedUpgradedText = string.Format(LocalStr.FMT_DatabaseisnotX1, Rebranding.Rebranding.Instance.Source.CdbName);
                            break;
                        // An empty database is allowed through because the installer fills it from
                        // the creation script.
                        case CheckMelvitiaDatabaseResultEnum.Empty:
                            result.DbCreatedUpgradedText = LocalStr.Databaseisempty;
                            result.DbExistsButProblemAndCanNotContinueWizard = false;
                            break;
                        case CheckMelvitiaDatabaseResultEnum.Ok:
                            result.DbExistsButProblemAndCanNotContinueWizard = false;
                            result.IsDbCreatedUpgraded = true;
                            result.DbCreatedUpgradedText = LocalStr.Databaseexists;
                            // Reached only for a current structure, so the account tests below run
                            // only here.
                            parameters.MelvitiaDatabaseFound = true;

                            // reader
                            if (!credentials.ReaderPwdWasSet)
                            {
                                result.IsReaderCreated = false;
                                result.ReaderText = LocalStr.Notcreatedyet;
                            }
                            else
                            {
                                // Cloning keeps the server and database of the sa settings but
                                // swaps the user, leaving parameters.ConnParsSa unchanged for the
                                // later checks.
                                ConnPars cp = parameters.ConnParsSa.Clone();
                                cp.User = "reader";
                                cp.Password = credentials.ReaderPwd;
                                // Any result other than Reader, including one from a wrong
                                // password, counts the account as not created.
                                if (new Cdb(cp).CheckServiceability() != CheckServiceabilityResult.Reader)
                                {
                                    result.IsReaderCreated = false;
                                    result.ReaderText = LocalStr.Notcreatedyet;
                                }
                                else
                                {
                                    result.IsReaderCreated = true;
                                    result.ReaderText = LocalStr.Created;
                                    parameters.ReaderCreated = true;
                                    parameters.ReaderPwd = credentials.ReaderPwd;
                                }
                            }

                            // reader_extra
                            if (!credentials.ReaderExtraPwdWasSet)
                            {
                                result.IsReaderExtraCreated = false;
                                result.ReaderExtraText = LocalStr.Notcreatedyet;
                            }
                            else
                            {
                                ConnPars cp = parameters.ConnParsSa.Clone();
                                cp.User = "reader_extra";
                                cp.Password = credentials.ReaderExtraPwd;
                                // Mirrors DatabaseAccounts.Exists for ReaderExtra: the login must
                                // act as a reader and, checked through the sa connection, belong
                                // to the restricted writer role.
                                if (new Cdb(cp).CheckServiceability() != CheckServiceabilityResult.Reader ||
                                !new Cdb(parameters.ConnParsSa).IsUserAndInRole("reader_extra", "dldb_restricted_writer"))
                                {
                                    result.IsReaderExtraCreated = false;
                                    result.ReaderExtraText = LocalStr.Notcreatedyet;
                                }
                                else
                                {
                                    result.IsReaderExtraCreated = true;
                                    result.ReaderExtraText = LocalStr.Created;
                                    parameters.ReaderExtraCreated = true;
                                    parameters.ReaderExtraPwd = credentials.ReaderExtraPwd;
                                }
                            }

                            // writer
                            if (!credentials.WriterPwdWasSet)
                            {
                                result.IsWriterCreated = false;
                                result.WriterText = LocalStr.Notcreatedyet;
                            }
                            else
                            {
                                ConnPars cp = parameters.ConnParsSa.Clone();
                                cp.User = "writer";
                                cp.Password = credentials.WriterPwd;
                                // The writer passes only on Writer serviceability; a login that
                                // only reads does not count.
                                if (new Cdb(cp).CheckServiceability() != CheckServiceabilityResult.Writer)
                                {
                                    result.IsWriterCreated = false;
                                    result.WriterText = LocalStr.Notcreatedyet;
                                }
                                else
                                {
                                    result.IsWriterCreated = true;
                                    result.WriterText = LocalStr.Created;
                                    parameters.WriterCreated = true;
                                    parameters.WriterPwd = credentials.WriterPwd;
                                }
                            }
                            break;
                    }

                    break;
            }
        }
    }
}
