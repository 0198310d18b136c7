/*
 * Checks whether one of three fixed database accounts exists with the rights it needs, and creates
 * such an account from an SQL template resource. Both methods turn the account type into a fixed
 * login name through GetName. Create fills the template with that name, the escaped password and
 * the database name, then runs it on the server connection. For ReaderExtra, existing as a reader
 * is not enough: the login must also belong to RestrictedWriterRole.
 */
using System;
using Melvitia.MelvitiaDatabase;
using Melvitia.Setup.Common;
using Melvitia.Setup.Properties;
using Melvitia.Setup.Rebranding;

namespace Melvitia.Setup.Installation
{
    sealed class DatabaseAccounts
    {
        /// <summary>
        /// DatabaseInspector.Check uses the same role name as a literal, so both must change
        /// together.
        /// </summary>
        internal const string RestrictedWriterRole = "dldb_restricted_writer";

        public bool Exists(ConnPars connection, DatabaseAccountType account)
        {
            Cdb cdb = new Cdb(connection);
            // The ternary binds first: Writer needs only the writer check, Reader only the reader
            // check, and ReaderExtra needs the reader check and the role membership.
            return account == DatabaseAccountType.Writer ?
                cdb.ExistsUserAsWriter(GetName(account)) :
                cdb.ExistsUserAsReader(GetName(account)) &&
                    (account != DatabaseAccountType.ReaderExtra ||
                        cdb.IsUserAndInRole(GetName(account), RestrictedWriterRole));
        }

        public void Create(ConnPars serverConnection, DatabaseAccountType account, string password)
        {
            string template;
            switch (account)
            {
                case DatabaseAccountType.Reader:
                    template = Resources.SQL_CREATE_READER;
                    break;
                case DatabaseAccountType.ReaderExtra:
                    template = Resources.SQL_CREATE_RESTRICTED_WRITER;
                    break;
                case DatabaseAccountType.Writer:
                    template = Resources.SQL_CREATE_WRITER;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("account");
            }

            // Doubling single quotes keeps the password inside the SQL string literal, so o'k
            // becomes o''k.
            string sqlServerEscapedPassword = password.Replace("'", "''");
            // The account name, password and database name are format arguments 0, 1 and 2 of
            // whichever template was chosen.
            string script = string.Format(template,
                GetName(account), sqlServerEscapedPassword, Rebranding.Rebranding.Instance.Source.DatabaseName);

            new Cdb(serverConnection).ExecuteStoreCommand(script, true);
        }

        /// <summary>
        /// DatabaseInspector.Check logs in with these same three names as literals, so a rename
        /// here must be made there too.
        /// </summary>
        private static string GetName(DatabaseAccountType account)
        {
            switch (account)
            {
                case DatabaseAccountType.Reader: return "reader";
                case DatabaseAccountType.ReaderExtra: return "reader_extra";
                case DatabaseAccountType.Writer: return "writer";
                default: throw new ArgumentOutOfRangeException("account");
            }
        }
    }
}
