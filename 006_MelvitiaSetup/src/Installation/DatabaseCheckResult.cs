/*
 * Holds the outcome of one database check as a flag and a display text for the database and for
 * each of the three accounts. DatabaseInspector.Check resets every field except
 * DbCreatedUpgradedText before filling them.
 */
namespace Melvitia.Setup.Installation
{
    sealed class DatabaseCheckResult
    {
        /// <summary>
        /// True when the database exists but is unusable. Only a missing, older, empty or current
        /// database clears it.
        /// </summary>
        public bool DbExistsButProblemAndCanNotContinueWizard
        {
            get;
            set;
        }

        /// <summary>
        /// Set only when the structure is of an older version, which lets DatabaseInstaller take
        /// its upgrade path.
        /// </summary>
        public bool DbIsOfOldDbApiVersion
        {
            get;
            set;
        }

        /// <summary>
        /// True only when the structure check returned Ok, and only then are the account flags
        /// below tested.
        /// </summary>
        public bool IsDbCreatedUpgraded
        {
            get;
            set;
        }

        /// <summary>
        /// True only when a login as reader with the known password reports reader serviceability.
        /// </summary>
        public bool IsReaderCreated
        {
            get;
            set;
        }

        public bool IsReaderExtraCreated
        {
            get;
            set;
        }

        public bool IsWriterCreated
        {
            get;
            set;
        }

        public string DbCreatedUpgradedText
        {
            get;
            set;
        }

        public string ReaderText
        {
            get;
            set;
        }

        public string ReaderExtraText
        {
            get;
            set;
        }

        public string WriterText
        {
            get;
            set;
        }
    }
}
