/*
 * Registers with Entity Framework a factory that makes MySqlHistoryContext the migration history
 * context for connections using the MySql.Data.MySqlClient provider.
 */
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Migrations.History;
using Model.Concrete;

namespace ViewDesktop
{
    public class MySqlEFConfiguration : DbConfiguration
    {
        public MySqlEFConfiguration()
        {
            SetHistoryContext(
                "MySql.Data.MySqlClient",
                (conn, schema) => new MySqlHistoryContext(conn, schema));
        }
    }
}
