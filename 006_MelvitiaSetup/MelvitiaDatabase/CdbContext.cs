using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.SqlServer;
using System.Data.SqlClient;

namespace Melvitia.MelvitiaDatabase
{
    /// <summary>
    /// Code-based provider configuration, so no configuration file is needed.
    /// </summary>
    public class CdbDbConfiguration : DbConfiguration
    {
        public CdbDbConfiguration()
        {
            SetProviderFactory("System.Data.SqlClient", SqlClientFactory.Instance);
            SetProviderServices("System.Data.SqlClient", SqlProviderServices.Instance);
            SetDefaultConnectionFactory(new SqlConnectionFactory());
        }
    }

    /// <summary>
    /// Context over the system's database; the setup uses it for store commands only.
    /// </summary>
    [DbConfigurationType(typeof(CdbDbConfiguration))]
    public class CdbContext : DbContext
    {
        static CdbContext()
        {
            Database.SetInitializer<CdbContext>(null);
        }

        public CdbContext(DbConnection connection, bool contextOwnsConnection)
            : base(connection, contextOwnsConnection)
        {
        }
    }
}
