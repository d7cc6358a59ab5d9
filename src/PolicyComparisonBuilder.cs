/*
 * Compares the row-level security policies of two PostgreSQL catalogs. Build wires a Comparer
 * whose preparer has sub-preparers typed for table names and role names. It feeds that Comparer
 * creators from GetPolicies, which walks PgPolicies grouped by table and keeps a table's policies
 * when the table's schema matches or when all schemas are compared.
 */
using System;
using System.Collections.Generic;
using Catalogs;
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;
using DatabaseObjects.Postgres;

namespace Comparing.ComparableDatabaseObjects.Postgres
{
    public class PolicyComparisonBuilder : IFullComparisonBuilder
    {
        public PolicyComparisonBuilder(PgCatalog x, PgCatalog y, string xSchema = "", string ySchema = "")
        {
            this.X = x;
            this.Y = y;
            XSchema = xSchema;
            YSchema = ySchema;
            // A blank schema on either side turns the schema filter off for both catalogs.
            CompareAllSchemas = string.IsNullOrWhiteSpace(xSchema) || string.IsNullOrWhiteSpace(ySchema);
        }

        public string Description { get { return "policies"; } }
        PgCatalog X { get; }
        PgCatalog Y { get; }
        public string XSchema { get; }
        public string YSchema { get; }
        public bool CompareAllSchemas { get; }
        public void Build(Action<string> progressReporter, Action<Comparison.Comparison> saveComparison,
            Func<bool> shouldCancel, ComparisonOptions comparisonOptions)
        {
            this.GetPolicyComparer(comparisonOptions).Compare(
                this.GetPolicies(X, XSchema),
                this.GetPolicies(Y, YSchema),
                progressReporter: progressReporter,
                saveComparison: saveComparison,
                compareAllSchemas: CompareAllSchemas,
                shouldCancel: shouldCancel);
        }
        private Comparer<IPolicy> GetPolicyComparer(ComparisonOptions comparisonOptions)
        {
            return new Comparer<IPolicy>(
                ComparisonObjectType.Policy,
                new ComparisonPreparer<IPolicy>(
                    comparisonOptions,
                    new SubComparisonPreparer<IPolicy, ITableName>(
                        ComparisonObjectType.TableName,
                        comparisonOptions),
                        new SubComparisonPreparer<IPolicy, IRoleName>(
                            ComparisonObjectType.RoleName,
                            comparisonOptions)));
        }
        private List<DatabaseObjectCreator<IPolicy>> GetPolicies(PgCatalog catalog, string schemaName)
        {
            var creators = new List<DatabaseObjectCreator<IPolicy>>();
            // Each PgPolicies entry is keyed by the owning table's oid and holds that table's
            // policies; the key fetches the table from PgClasses, and the table's RelNamespace
            // then fetches its namespace.
            foreach (var c in catalog.PgPolicies)
            {
                var table = catalog.PgClasses[c.Key];
                var ns = catalog.PgNamespaces[table.RelNamespace];
                // Unlike the operator builders, this method filters out neither pg_catalog objects
                // nor objects owned by an extension.
                if (CompareAllSchemas || ns.NspName == schemaName)
                {
                    foreach (var pgPolicy in c.Value)
                    {
                        // The name is qualified by table because policy names need only be unique
                        // within one table, so policy owner_only on table orders becomes
                        // "orders.owner_only". PolicyFactory.Create is deferred until the creator
                        // runs.
                        creators.Add(new DatabaseObjectCreator<IPolicy>(() =>
                        PolicyFactory.Create(catalog, pgPolicy))
                        {
                            Name = table.RelName + "." + pgPolicy.PolName,
                            SchemaName = ns.NspName
                        });
                    }
                }
            }
            return creators;
        }
    }
}
