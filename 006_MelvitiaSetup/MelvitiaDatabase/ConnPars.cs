namespace Melvitia.MelvitiaDatabase
{
    public enum ServerTypeEnum
    {
        Mssql
    }

    /// <summary>
    /// Where and as whom to connect; Database may be empty for a connection to the server alone.
    /// </summary>
    public class ConnPars
    {
        public ServerTypeEnum ServerType { get; set; }
        public bool OSAuth { get; set; }
        public string Server { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public string Database { get; set; }

        public ConnPars Clone()
        {
            return (ConnPars)MemberwiseClone();
        }
    }
}
