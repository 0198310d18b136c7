/*
 * Passwords for the three database accounts, each with a flag saying whether one was supplied;
 * DatabaseInspector.Check fills in the unset ones.
 */
namespace Melvitia.Setup.Installation
{
    sealed class DatabaseCredentials
    {
        public string ReaderPwd { get; set; }
        public string ReaderExtraPwd { get; set; }
        public string WriterPwd { get; set; }
        public bool ReaderPwdWasSet { get; set; }
        public bool ReaderExtraPwdWasSet { get; set; }
        public bool WriterPwdWasSet { get; set; }
    }
}
