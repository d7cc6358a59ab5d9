/*
 * Compares the non-constraint Postgres indexes of two catalogs, X and Y, including each index's
 * columns as sub-objects. GetIndexes turns each side's index rows into lazy creators keyed by the
 * index relation's name and schema. Build hands both lists and the schema flag to a comparer made
 * by GetIndexComparer. No re-pairing callback is passed, so only the comparer's own matching
 * applies.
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
    public class IndexFullComparisonBuilder : IFullComparisonBuilder
    {
        public IndexFullComparisonBuilder(PgCatalog x, PgCatalog y, string xSchema = "", string ySchema = "")
        {
            X = x;
            Y = y;
            XSchema = xSchema;
            YSchema = ySchema;
            // A blank schema on either side switches both sides to reading every schema.
            CompareAllSchemas = string.IsNullOrWhiteSpace(xSchema) || string.IsNullOrWhiteSpace(ySchema);
        }

        public string Description => "indexes";

        private PgCatalog X { get; }
        private PgCatalog Y { get; }
        public string XSchema { get; }
        public string YSchema { get; }
        public bool CompareAllSchemas { get; }

        public void Build(Action<string> progressReporter, Action<Comparison.Comparison> saveComparison, Func<bool> shouldCancel, ComparisonOptions comparisonOptions)
        {
            var comparer = GetIndexComparer(comparisonOptions);

            comparer.Compare(
                GetIndexes(X, XSchema),
                GetIndexes(Y, YSchema),
                progressReporter,
                saveComparison,
                CompareAllSchemas,
                shouldCancel);
        }

        /// <summary>
        /// Columns are compared as sub-objects of each index, using the same options.
        /// </summary>
        private Comparer<IIndex> GetIndexComparer(ComparisonOptions comparisonOptions)
        {
            return new Comparer<IIndex>(
                    ComparisonObjectType.Index,
                    new ComparisonPreparer<IIndex>(
                        comparisonOptions,
                        new SubComparisonPreparer<IIndex, IColumnName>(ComparisonObjectType.Column, comparisonOptions)
                    )
                );
        }

        private List<DatabaseObjectCreator<IIndex>> GetIndexes(PgCatalog catalog, string schemaName)
        {
            var indexCreators = new List<DatabaseObjectCreator<IIndex>>();
            // With a schema given, the filter checks the NonSystemClasses key before the lookup,
            // so an index whose class is missing is dropped rather than causing a failed lookup.
            var indexes = (CompareAllSchemas ? catalog.PgIndexes.Values : catalog.PgIndexes.Values.Where(i => catalog.NonSystemClasses.ContainsKey(i.IndexRelId) && catalog.PgNamespaces[catalog.NonSystemClasses[i.IndexRelId].RelNamespace].NspName == schemaName));

            // Indexes marked as constraints are skipped. An index whose relation is not in
            // NonSystemClasses is skipped in both modes.
            foreach (var pgIndex in indexes.Where(p => p.IndIsConstraint == false && catalog.NonSystemClasses.ContainsKey(p.IndexRelId)))
            {
                var pgClass = catalog.NonSystemClasses[pgIndex.IndexRelId];

                // The index itself is built only when the comparer asks for it.
                indexCreators.Add(new DatabaseObjectCreator<IIndex>(() => IndexFactory.CreateIndex(catalog, pgClass))
                {
                    Name = pgClass.RelName,
                    SchemaName = catalog.PgNamespaces[pgClass.RelNamespace].NspName
                });
            }

            return indexCreators;
        }
    }
}
