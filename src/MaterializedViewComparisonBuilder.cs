/*
 * Compares the materialized views of two catalogs, X and Y, with no sub-object comparisons.
 * GetMaterializedViews scans each catalog's non-system classes and keeps those of the
 * materialized-view kind. Each kept view becomes a lazy creator keyed by its schema and relation
 * name. Build passes both lists and the schema flag to the comparer from GetComparer.
 */
using Catalogs;
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;
using DatabaseObjects.Postgres;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Comparing.ComparableDatabaseObjects.Postgres
{
    public class MaterializedViewComparisonBuilder : IFullComparisonBuilder
    {
        public MaterializedViewComparisonBuilder(PgCatalog x, PgCatalog y, string xSchema = "", string ySchema = "")
        {
            X = x;
            Y = y;
            XSchema = xSchema;
            YSchema = ySchema;
            // A blank schema on either side makes both sides read every schema.
            CompareAllSchemas = string.IsNullOrWhiteSpace(xSchema) || string.IsNullOrWhiteSpace(ySchema);
        }

        public string Description => "materialized views";

        private PgCatalog X { get; }
        private PgCatalog Y { get; }
        public string XSchema { get; }
        public string YSchema { get; }
        public bool CompareAllSchemas { get; }

        public void Build(Action<string> progressReporter, Action<Comparison.Comparison> saveComparison, Func<bool> shouldCancel, ComparisonOptions comparisonOptions)
        {
            var comparer = GetComparer(comparisonOptions);

            comparer.Compare(
                GetMaterializedViews(X, XSchema),
                GetMaterializedViews(Y, YSchema),
                progressReporter,
                saveComparison,
                CompareAllSchemas,
                shouldCancel);
        }

        private Comparer<IMaterializedView> GetComparer(ComparisonOptions comparisonOptions)
        {
            return new Comparer<IMaterializedView>(
                ComparisonObjectType.MaterializedView,
                new ComparisonPreparer<IMaterializedView>(comparisonOptions));
        }

        /// <summary>
        /// schemaName is only used when a schema filter applies. In all-schemas mode it is ignored.
        /// </summary>
        private List<DatabaseObjectCreator<IMaterializedView>> GetMaterializedViews(PgCatalog catalog, string schemaName = "")
        {
            var matViewCreators = new List<DatabaseObjectCreator<IMaterializedView>>();
            var matViewFactory = new MaterializedViewFactory();

            // Each NonSystemClasses entry is split into key and class. Only the class is used, and
            // it is filtered by the name of its namespace when one schema is compared.
            foreach (var (_, pgClass) in
                CompareAllSchemas
                    ? catalog.NonSystemClasses
                    : catalog.NonSystemClasses.Where(c => catalog.PgNamespaces[c.Value.RelNamespace].NspName == schemaName))
            {
                // Non-system classes of any other relation kind are passed over here.
                if (pgClass.RelationKind == RelationKind.MaterializedView)
                {
                    // The view object is created only when the comparer calls CreateObject on this
                    // creator.
                    matViewCreators.Add(new DatabaseObjectCreator<IMaterializedView>(() => matViewFactory.Create(catalog, pgClass))
                    {
                        SchemaName = catalog.PgNamespaces[pgClass.RelNamespace].NspName,
                        Name = pgClass.RelName
                    });
                }
            }

            return matViewCreators;
        }
    }
}
