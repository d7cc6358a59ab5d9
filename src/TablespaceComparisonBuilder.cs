/*
 * Compares the tablespaces of two PostgreSQL catalogs. Build collects a lazy creator for each
 * tablespace in X and Y, except the built-in ones, then builds a comparer and runs it over both
 * lists. Tablespaces belong to no schema, so every creator gets an empty SchemaName, and true is
 * passed to Compare where the schema builders pass their CompareAllSchemas flag.
 */
using Comparison.Comparers;
using System;
using System.Collections.Generic;
using Catalogs;
using Comparison;
using DatabaseObjects.Postgres;
using System.Linq;
using DatabaseObjects;
using Comparison.Comparers.Cluster;

namespace Comparing.ComparableDatabaseObjects.Postgres
{
    public class TablespaceComparisonBuilder : IFullComparisonBuilder
    {
        public string Description => "tablespaces";

        private PgCatalog X { get; }
        private PgCatalog Y { get; }

        public TablespaceComparisonBuilder(PgCatalog x, PgCatalog y)
        {
            X = x;
            Y = y;
        }

        public void Build(Action<string> progressReporter, Action<Comparison.Comparison> saveComparison, Func<bool> shouldCancel, ComparisonOptions comparisonOptions)
        {
            IEnumerable<DatabaseObjectCreator<ITableSpace>> xChildren = GetTablespaces(X);
            IEnumerable<DatabaseObjectCreator<ITableSpace>> yChildren = GetTablespaces(Y);
            Comparer<ITableSpace> comparer = GetComparer(comparisonOptions);
            comparer.Compare(xChildren, yChildren, progressReporter, saveComparison, true, shouldCancel);
        }

        /// <summary>
        /// The only possible sub-comparison is ACL items down to single privileges. When privileges
        /// are ignored, the preparer gets an empty array, and only the tablespace objects
        /// themselves are compared.
        /// </summary>
        private Comparer<ITableSpace> GetComparer(ComparisonOptions comparisonOptions)
        {
            List<IComparisonPreparer<ITableSpace>> comparisons = new List<IComparisonPreparer<ITableSpace>>();

            if (!comparisonOptions.IgnorePrivileges)
            {
                comparisons.Add(new SubComparisonPreparer<ITableSpace, ObjectAcl>(ComparisonObjectType.AclItem, comparisonOptions,
                    new SubComparisonPreparer<ObjectAcl, Privilege>(ComparisonObjectType.Privilege)));
            }
            
            return new Comparer<ITableSpace>(ComparisonObjectType.TableSpace, new ComparisonPreparer<ITableSpace>(comparisonOptions, comparisons.ToArray()));
        }

        private List<DatabaseObjectCreator<ITableSpace>> GetTablespaces(PgCatalog catalog)
        {
            List<DatabaseObjectCreator<ITableSpace>> tableSpaces = new List<DatabaseObjectCreator<ITableSpace>>();
            
            // pg_default and pg_global exist in every PostgreSQL cluster, so they are left out and
            // never show up as differences.
            string[] ignoreTableSpaces = {"pg_default", "pg_global"};
            var result = catalog.PgTablespaces.Where(t => !ignoreTableSpaces.Contains(t.Value.SpcName));

            foreach (var pgTablespace in result)
            {
                // TableSpaceFactory runs only when CreateObject is called. The name is available
                // before that.
                tableSpaces.Add(new DatabaseObjectCreator<ITableSpace>(() => TableSpaceFactory.Create(catalog, pgTablespace.Value))
                {
                    Name = pgTablespace.Value.SpcName,
                    SchemaName = string.Empty
                });
            }

            return tableSpaces;
        }
    }
}
