/*
 * Presents the Postgres database object through the comparison IDatabase interface. It can be
 * built from catalog rows or created empty for JSON deserialization.
 */
using Comparing.ComparableDatabaseObjects.Interfaces;
using Newtonsoft.Json;

namespace Comparing.ComparableDatabaseObjects.Postgres
{
    public class Database : DatabaseObjects.Postgres.Database, IDatabase
    {
        [JsonConstructor]
        public Database()
        {
        }

        public Database(Catalogs.PgDatabase pgDatabase, Catalogs.PgCatalog pgCatalog) : base(pgDatabase, pgCatalog)
        {
        }
    }
}
