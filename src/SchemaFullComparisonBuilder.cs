/*
 * Compares schemas (namespaces) between two PostgreSQL catalogs. Build creates a schema Comparer
 * and feeds it one lazily created entry per namespace in each catalog. System namespaces, meaning
 * information_schema and every name starting with "pg_", are skipped. ACL entries with their
 * nested privileges are compared only when privileges are not ignored. Schemas are matched by
 * their own name with an empty SchemaName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Catalogs;
using Comparison;
using Comparison.Comparers;
using DatabaseObjects.Postgres;
using Cluster = Comparison.Comparers.Cluster;

namespace Comparing.ComparableDatabaseObjects.Postgres
{
    public class SchemaFullComparisonBuilder : IFullComparisonBuilder
    {
        public SchemaFullComparisonBuilder(PgCatalog x, PgCatalog y)
        {
            X = x;
            Y = y;
        }

        PgCatalog X { get; }
        PgCatalog Y { get; }
        public string Description => "schemas";

        public void Build(Action<string> progressReporter, Action<Comparison.Comparison> saveComparison,
            Func<bool> shouldCancel, ComparisonOptions comparisonOptions)
        {
            var schemaComparer = GetComparer(comparisonOptions);
            schemaComparer.Compare(GetSchemas(X), GetSchemas(Y), progressReporter, saveComparison, true, shouldCancel);
        }

        Comparer<DatabaseObjects.ISchema> GetComparer(ComparisonOptions comparisonOptions)
        {
            // The list starts empty, so with IgnorePrivileges set the comparer gets no
            // sub-comparisons at all.
            var preparers = new List<IComparisonPreparer<DatabaseObjects.ISchema>>();

            if (!comparisonOptions.IgnorePrivileges)
            {
                // Each ACL item is compared, and inside it each privilege, through a two-level
                // preparer chain.
                preparers.Add(
                    new SubComparisonPreparer<DatabaseObjects.ISchema, DatabaseObjects.ObjectAcl>(
                        Cluster.ComparisonObjectType.AclItem, comparisonOptions, 
                        new []
                        {
                            new SubComparisonPreparer<DatabaseObjects.ObjectAcl, DatabaseObjects.Privilege>(Cluster.ComparisonObjectType.Privilege),
                        }));
            }

            return new Comparer<DatabaseObjects.ISchema>(Cluster.ComparisonObjectType.Schema,
                new ComparisonPreparer<DatabaseObjects.ISchema>(comparisonOptions, preparers.ToArray()));
        }

        List<DatabaseObjectCreator<DatabaseObjects.ISchema>> GetSchemas(PgCatalog catalog)
        {
            var result = new List<DatabaseObjectCreator<DatabaseObjects.ISchema>>();
            // ToList evaluates the system oid list once, so it is not re-run for each namespace
            // tested below.
            var systemNamespaces = catalog.PgNamespaces.Where(n =>
                    n.Value.NspName == "information_schema" ||
                    n.Value.NspName.StartsWith("pg_"))
                .Select(n => n.Value.Oid)
                .ToList();
            var schemaFactory = new SchemaFactory();
            // Each namespace entry is tested by its dictionary key against the collected system
            // oids.
            foreach (var pgSchema in catalog.PgNamespaces.Where(n => !systemNamespaces.Contains(n.Key)))
            {
                result.Add(new DatabaseObjectCreator<DatabaseObjects.ISchema>(() =>
                        schemaFactory.CreateSchema(catalog, pgSchema.Value))
                    {Name = pgSchema.Value.NspName, SchemaName = string.Empty});
            }

            return result;
        }
    }
}
