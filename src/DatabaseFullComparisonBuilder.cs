/*
 * Compares the database-level entry of two catalogs. Build wraps each PgDatabases row in a creator
 * with an empty schema name, then passes only the first creator from each side to the comparer's
 * single-pair Compare. The comparer adds ACL items, with their privileges nested inside, unless
 * privileges are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Comparing.ComparableDatabaseObjects.Interfaces;
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using Catalogs;
using Database = Comparing.ComparableDatabaseObjects.Postgres.Database;

namespace Comparing.ComparableDatabaseObjects.Postgres
{
    public class DatabaseFullComparisonBuilder : IFullComparisonBuilder
    {
        public DatabaseFullComparisonBuilder(Catalogs.PgCatalog x, Catalogs.PgCatalog y)
        {
            X = x;
            Y = y;
        }

        private PgCatalog X { get; }
        private PgCatalog Y { get; }
        public string Description => "databases";

        /// <inheritdoc />
        public void Build(Action<string> progressReporter, Action<Comparison.Comparison> saveComparison,
            Func<bool> shouldCancel, ComparisonOptions comparisonOptions)
        {
            // ToList copies the rows, but Select stays lazy, so a creator is made only when
            // enumerated. First() below builds just one creator per side, and it throws
            // InvalidOperationException if PgDatabases is empty.
            var x = X.PgDatabases.ToList().Select(d => new DatabaseObjectCreator<IDatabase>(() =>
                new Database(d.Value, X))
            {
                SchemaName = string.Empty,
                Name = d.Value.DatName
            });
            var y = Y.PgDatabases.ToList().Select(d => new DatabaseObjectCreator<IDatabase>(() =>
                new Database(d.Value, Y))
            {
                SchemaName = string.Empty,
                Name = d.Value.DatName
            });

            // This overload takes a single pair and no schema flag. Any databases after the first
            // on either side are not compared.
            GetDatabaseComparer(comparisonOptions).Compare(x.First(), y.First(), progressReporter, saveComparison,
                shouldCancel);
        }

        private Comparer<IDatabase> GetDatabaseComparer(ComparisonOptions comparisonOptions)
        {
            var subComparisonPreparers = new List<IComparisonPreparer<IDatabase>>();
            // Sub-comparison is nested: each ACL item of a database is compared, and within it
            // each Privilege.
            if (!comparisonOptions.IgnorePrivileges)
            {
                subComparisonPreparers.Add(new SubComparisonPreparer<IDatabase, DatabaseObjects.ObjectAcl>(
                    ComparisonObjectType.AclItem, comparisonOptions,
                    new SubComparisonPreparer<DatabaseObjects.ObjectAcl, DatabaseObjects.Privilege>(
                        ComparisonObjectType.Privilege
                    )));
            }

            return new Comparer<IDatabase>(ComparisonObjectType.Database,
                new ComparisonPreparer<IDatabase>(comparisonOptions, subComparisonPreparers.ToArray()));
        }
    }
}
