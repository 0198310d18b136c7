/*
 * Brings the target database to the current structure. When it is missing, the database is
 * created, with its file folders read from the instance's registry settings. When it is empty, the
 * bundled creation script runs batch by batch and a new identification GUID is stored. When it is
 * older, the upgrade path asks for confirmation, stops the services, backs up to a chosen file and
 * runs the bundled alter script. Any other state throws. The interaction object supplies every
 * confirmation, the backup file choice and the progress display.
 */
using System;
using System.Data.Entity;
using System.IO;
using System.Text;
using Melvitia.MelvitiaDatabase;
using Melvitia.Setup.Common;
using Melvitia.Setup.Properties;
using Melvitia.Setup.Rebranding;
using Melvitia.Setup.VM;
using LocalStr = Melvitia.Setup.Properties.Resources;
using Microsoft.Win32;

namespace Melvitia.Setup.Installation
{
    sealed class DatabaseInstaller
    {
        public void CreateOrUpgrade(Parameters parameters, IDatabaseInstallationInteraction interaction)
        {
            // Runs first so the structure check below has a database to examine.
            CreateDatabaseIfMissing(parameters);

            CheckMelvitiaDatabaseResultEnum result = new Cdb(parameters.ConnParsSa).CheckMelvitiaDatabase();
            if (result == CheckMelvitiaDatabaseResultEnum.Empty)
            {
                InitializeDatabase(parameters, interaction);
            }
            else if (result == CheckMelvitiaDatabaseResultEnum.Older)
            {
                UpgradeDatabase(parameters, interaction);
            }
            else
            {
                // An Ok, Newer, Corrupt or not-Melvitia database all end here, so calling this on
                // an already current database throws.
                throw new Exception("Create/Upgrade database: Unexpected state reached: Database is not empty and can not create or upgrade.");
            }
        }

        private static void CreateDatabaseIfMissing(Parameters parameters)
        {
            // Nothing is created unless the sa connection check reports the database missing.
            if (new Cdb(parameters.ConnParsSa).CheckConnectionToDatabase() == CheckConnectionToDatabaseResultEnum.DatabaseDoesntExists)
            {
                // Autodetect location where db / log files should be created
                string dataDir = null;
                string logDir = null;

                // The registry view follows the instance's bitness, and the keys are looked up
                // under the instance's own registry name; any failure, such as a missing key
                // giving a null reference, falls to the catch below.
                try
                {
                    // Read default directories from registry
                    using (RegistryKey local = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, parameters.InstanceInfo.Is64Bit ? RegistryView.Registry64 : RegistryView.Registry32))
                    {
                        using (RegistryKey mssqlServerKey = local.OpenSubKey(string.Format(@"SOFTWARE\Microsoft\Microsoft SQL Server\{0}\MSSQLServer", parameters.InstanceInfo.RegKeyName), false))
                        {
                            // These values exist only when default folders were configured for the
                            // instance, so either can be null.
                            dataDir = (string)mssqlServerKey.GetValue("DefaultData");
                            logDir = (string)mssqlServerKey.GetValue("DefaultLog");
                        }

                        // With only a data folder known, the log files go there too.
                        if (dataDir != null && logDir == null)
                        {
                            logDir = dataDir;
                        }

                        if (dataDir == null || logDir == null)
                        {
                            using (RegistryKey parametersKey = local.OpenSubKey(string.Format(@"SOFTWARE\Microsoft\Microsoft SQL Server\{0}\MSSQLServer\Parameters", parameters.InstanceInfo.RegKeyName), true))
                            {
                                if (dataDir == null)
                                {
                                    // SQLArg0 holds the -d startup parameter with the master data
                                    // file, so Substring(2) drops "-d" and GetDirectoryName keeps
                                    // the folder: "-dC:\Data\master.mdf" gives "C:\Data".
                                    dataDir = (string)parametersKey.GetValue("SQLArg0");
                                    dataDir = Path.GetDirectoryName(dataDir.Substring(2));
                                }

                                if (logDir == null)
                                {
                                    logDir = (string)parametersKey.GetValue("SQLArg2");
                                    // SQLArg2 holds the -l startup parameter with the master log
                                    // file, reduced to its folder the same way.
                                    logDir = Path.GetDirectoryName(logDir.Substring(2));
                                }
                            }
                        }

                        // A folder that is still missing or empty stops creation rather than
                        // letting the database land in an unknown place.
                        if (dataDir == null || dataDir == string.Empty)
                        {
                            throw new Exception("Failed to retrieve data folder.");
                        }

                        if (logDir == null || logDir == string.Empty)
                        {
                            throw new Exception("Failed to retrieve log folder.");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Every failure above, including the two thrown just before, becomes one
                    // exception that keeps only the inner message.
                    throw new Exception(string.Format("Failed to detect default data folder of SQL server: {0}", ex.Message));
                }

                // Create database
                string timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");

                string dataDb = Consts.DATABASE;
                string dataLog = Consts.DATABASE + "_log";

                // The yyyyMMdd_HHmmss suffix keeps the new file names apart from files of an
                // earlier database in the same folders.
                string dataNameDb = Path.Combine(dataDir, string.Format("{0}_{1}.mdf", dataDb, timestamp));
                string dataNameLog = Path.Combine(logDir, string.Format("{0}_{1}.ldf", dataLog, timestamp));

                // Only the file paths get their quotes doubled; the database and logical file
                // names come from Consts.DATABASE and are inserted unchanged.
                string sql = string.Format(new StringBuilder().
                    AppendLine("CREATE DATABASE {0}").
                    AppendLine("ON").
                    AppendLine("( NAME = {0},").
                    AppendLine("    FILENAME = '{1}')").
                    AppendLine("LOG ON").
                    AppendLine("( NAME = {2},").
                    AppendLine("    FILENAME = '{3}')").
                    ToString(), dataDb, dataNameDb.Replace("'", "''"), dataLog, dataNameLog.Replace("'", "''"));

                // This runs on the connection without a database because the target does not exist
                // yet.
                new Cdb(parameters.ConnParsSaNoDb).ExecuteStoreCommand(sql);
            }
        }

        /// <summary>
        /// The script is read in the system's default code page and split into batches at lines
        /// holding only GO. GO is a client-side separator, not T-SQL, so each batch between
        /// separators is sent on its own.
        /// </summary>
        private static void InitializeDatabase(Parameters parameters, IDatabaseInstallationInteraction interaction)
        {
            string[] scriptLines = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"SYSTEM\dldb_mssql_script.sql"), Encoding.Default);

            Cdb cdb = new Cdb(parameters.ConnParsSa);

            cdb.ExecuteStoreCommand(string.Format("use {0}", Consts.DATABASE));

            interaction.BeginProgress(false);
            try
            {
                int linesCount = scriptLines.Length;
                int countOfWritedLines = 0;

                StringBuilder sb = new StringBuilder();
                foreach (string line in scriptLines)
                {
                    // The match ignores case and surrounding spaces, so " Go " also ends a batch.
                    if (line.ToLower().Trim() == "go")
                    {
                        string sq = sb.ToString().Trim();
                        if (sq != string.Empty)
                            cdb.ExecuteStoreCommand(sq);
                        sb.Clear();
                    }
                    else
                    {
                        sb.AppendLine(line);
                    }

                    countOfWritedLines++;

                    // The double cast avoids integer division: after 50 of 200 lines this reports
                    // 25. An empty script never enters the loop, so there is no division by zero.
                    interaction.ReportProgress((int)((double)countOfWritedLines / linesCount * 100));
                }

                // Sends the last batch when the script does not end with GO.
                string s = sb.ToString().Trim();
                if (s != string.Empty)
                {
                    cdb.ExecuteStoreCommand(s);
                }
                sb.Clear();
            }
            finally
            {
                // The finally closes the progress display even when a batch fails.
                interaction.EndProgress(false);
            }

            // Runs only after the script has built the schema, storing a new GUID in braces format
            // to identify this database.
            cdb.ExecuteStoreCommand(string.Format("INSERT INTO keyDbIdentification (db_guid) VALUES ('{0}')", Guid.NewGuid().ToString("B")));
        }

        /// <summary>
        /// The steps run in a fixed order: confirm, stop the services, back up, confirm again, then
        /// alter. Declining a confirmation or choosing no backup file returns without changing the
        /// schema.
        /// </summary>
        private static void UpgradeDatabase(Parameters parameters, IDatabaseInstallationInteraction interaction)
        {
            if (!interaction.ConfirmUpgrade())
            {
                return;
            }

            ServiceHelper.StopAllCdbServices();

            // The connection is opened explicitly, so Entity Framework keeps it open for the
            // context and the USE below stays in effect for UpgradeDB.
            using (CdbContext context = Cdb.CreateCdbContext(parameters.ConnParsSa, true))
            {
                context.Database.Connection.Open();
                Cdb.ExecuteStoreCommand(context, "use " + Rebranding.Rebranding.Instance.Source.DatabaseName);

                // Backup database
                string backupFileName = interaction.ChooseBackupFile();
                // A null file name means no backup was chosen, and the upgrade is abandoned in the
                // else branch.
                if (backupFileName != null)
                {
                    interaction.BeginProgress(false);

                    try
                    {
                        // Clamps the percentage into 0 to 100: 120.5 gives 100, 42.7 gives 42, and
                        // a negative value or NaN gives 0 because both comparisons are false.
                        Action<double /* percent */> report = (double d) =>
                        {
                            int n = 0;

                            if (d > 100.0)
                                n = 100;
                            else if (d > 0.0)
                                n = (int)d;

                            interaction.ReportProgress(n);
                        };

                        new Cdb(parameters.ConnParsSa).BackupDatabase(backupFileName, Rebranding.Rebranding.Instance.Source.DatabaseName, report);
                    }
                    finally
                    {
                        interaction.EndProgress(false);
                    }
                }
                else
                {
                    return;
                }

                // A second confirmation follows the finished backup, before the schema is altered.
                if (!interaction.ConfirmBackup(backupFileName))
                {
                    return;
                }

                interaction.BeginProgress(true);

                try
                {
                    // Clamps the overall and the secondary percentage with the same rule and sends
                    // each to its own progress bar.
                    Action<double /* percent */, double /* secondaryPercent */> report = (double d, double d2) =>
                    {
                        {
                            int n = 0;

                            if (d > 100.0)
                                n = 100;
                            else if (d > 0.0)
                                n = (int)d;

                            interaction.ReportProgress(n);
                        }

                        {
                            int n = 0;

                            if (d2 > 100.0)
                                n = 100;
                            else if (d2 > 0.0)
                                n = (int)d2;

                            interaction.ReportSecondaryProgress(n);
                        }
                    };

                    // FileMode.Open throws when the alter script is missing from the SYSTEM
                    // folder.
                    using (FileStream stream = new FileStream(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"SYSTEM\dldb_mssql_alter_script.sql"), FileMode.Open))
                    {
                        Cdb.UpgradeDB(context, stream, report);
                    }
                }
                finally
                {
                    interaction.EndProgress(true);
                }
            }
        }
    }
}
