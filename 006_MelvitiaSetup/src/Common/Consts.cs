namespace Melvitia.Setup.Common
{
    public static class Consts
    {
        /// <summary>
        /// The system's database; the same name as the brand's database name.
        /// </summary>
        public static readonly string DATABASE = Rebranding.Rebranding.Instance.Source.DatabaseName;

        public const bool START_CDB_WEB_VIEWER_SERVICE = true;

        /// <summary>
        /// Static TCP ports the SQL Server instance may listen on, the first free one is taken.
        /// </summary>
        public static readonly int[] SQLSERVER_POSSIBLE_PORTS = { 1433, 14330, 14331, 14332 };

        // Listening ports of the services, the first free one is taken. Deprecated ports are
        // kept when a service already uses one, but never newly assigned.
        public static readonly int[] SOAPSVC_POSSIBLE_PORTS = { 80, 8080, 8081 };
        public static readonly int[] SOAPSVC_DEPRECATED_BUT_POSSIBLE_PORTS = { 8000 };
        public static readonly int[] SOAPSVC_POSSIBLE_SSL_PORTS = { 443, 8443 };
        public static readonly int[] SOAPSVC_DEPRECATED_POSSIBLE_SSL_PORTS = { 4443 };
        public static readonly int[] DATALINKSVC_DIAG_POSSIBLE_PORTS = { 8082, 8083 };
        public static readonly int[] DATALINKSVC_DEVSRV_POSSIBLE_PORTS = { 10001, 10002 };
        public static readonly int[] ALARMNTFRSVC_POSSIBLE_PORTS = { 8084, 8085 };
        public static readonly int[] WEBVIEWERSVC_POSSIBLE_PORTS = { 8090, 8091, 8092 };
    }
}
