/*
 * Supplies the extended-statistics part of a comparison between two PostgreSQL catalogs. Build
 * collects creator entries from each catalog with GetStatistics. It passes them, with the
 * callbacks and the CompareAllSchemas flag, to the comparer from GetStatisticsComparer. Schema
 * filtering follows the constructor: a blank schema on either side leaves both sides unfiltered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Catalogs;
using Comparison;
using Comparison.Comparers;
using Comparison.Comparers.Cluster;
using DatabaseObjects;
using DatabaseObjects.Postgres;

namespace Comparing.ComparableDatabaseObjects.Postgres
{
    public class StatisticsComparisonBuilder : IFullComparisonBuilder
    {
        public StatisticsComparisonBuilder(PgCatalog x, PgCatalog y, string xSchema = "", string ySchema = "")
        {
            X = x;
            Y = y;
            XSchema = xSchema;
            YSchema = ySchema;
            CompareAllSchemas = string.IsNullOrWhiteSpace(xSchema) || string.IsNullOrWhiteSpace(ySchema);
        }

        public string Description => "statistics";

        private PgCatalog X { get; }

        private PgCatalog Y { get; }

        public string XSchema { get; }

        public string YSchema { get; }

        public bool CompareAllSchemas { get; }

        public void Build(Action<string> progressReporter, Action<Comparison.Comparison> saveComparison, Func<bool> shouldCancel, ComparisonOptions comparisonOptions)
        {
            GetStatisticsComparer(comparisonOptions).Compare(
                GetStatistics(X, XSchema),
                GetStatistics(Y, YSchema),
                progressReporter, saveComparison, 
                CompareAllSchemas, shouldCancel);
        }

        private Comparer<IStatistics> GetStatisticsComparer(ComparisonOptions comparisonOptions)
        {
            // Each statistics object is prepared with two sub-comparisons, one over its table name
            // and one over its column names, and both receive the same options.
            return new Comparer<IStatistics>(
                ComparisonObjectType.Statistics,
                new ComparisonPreparer<IStatistics>(
                    comparisonOptions,
                    new SubComparisonPreparer<IStatistics, ITableName>(ComparisonObjectType.TableName, comparisonOptions),
                    new SubComparisonPreparer<IStatistics, IColumnName>(
                        ComparisonObjectType.ColumnName,
                        comparisonOptions)));
        }

        private List<DatabaseObjectCreator<IStatistics>> GetStatistics(PgCatalog catalog, string schemaName)
        {
            var statisticsDatabaseObjects = new List<DatabaseObjectCreator<IStatistics>>();

            IEnumerable<PgStatisticExt> statistics;
            // Filtering uses the statistics object's own namespace (StxNamespace), not the
            // namespace of the table it covers, so a statistics object in schema a on a table in
            // schema b belongs to a.
            if (!CompareAllSchemas)
                statistics = catalog.PgStatisticsEx.Where(s => catalog.PgNamespaces[s.StxNamespace].NspName == schemaName);
            else statistics = catalog.PgStatisticsEx;
            foreach (var pgStatisticsEx in statistics)
            {
                // Every statistics entry is kept, with no name pattern excluded, and
                // StatisticsFactory runs only when the creator is invoked.
                statisticsDatabaseObjects.Add(new DatabaseObjectCreator<IStatistics>(()
                    => StatisticsFactory.Create(catalog, pgStatisticsEx))
                {
                    Name = pgStatisticsEx.StxName,
                    SchemaName = catalog.PgNamespaces[pgStatisticsEx.StxNamespace].NspName
                });
            }

            return statisticsDatabaseObjects;
        }
    }
}
