// Stand-in for Microsoft.Practices.EnterpriseLibrary.Data, which no package registry serves:
// DatabaseFactory.CreateDatabase(string, bool) hands back a Database for the given connection
// string. The page opens no connection with it.
namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    public class Database
    {
        private readonly string connectionString;

        public Database(string connectionString)
        {
            this.connectionString = connectionString;
        }
    }

    public static class DatabaseFactory
    {
        public static Database CreateDatabase(string connectionString, bool isConnectionString)
        {
            return new Database(connectionString);
        }
    }
}
