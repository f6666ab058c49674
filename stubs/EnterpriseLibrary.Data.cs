// Stand-in for Microsoft.Practices.EnterpriseLibrary.Data, which no package registry serves:
// DatabaseFactory.CreateDatabase(string, bool) hands back a Database for the given connection
// string. The page opens no connection with it.
namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    public class Database
    {
        public Database(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; private set; }
    }

    public static class DatabaseFactory
    {
        public static Database CreateDatabase(string connectionString, bool isConnectionString)
        {
            return new Database(connectionString);
        }
    }
}
